/*
 * Turns process-mining results into a Markdown-style text block, supplies system prompts for four
 * report sections, and parses the model's JSON replies back into report values. Each prompt asks
 * for a fixed JSON shape, and its parser reads the matching key: "summary", "improvements",
 * "opportunities" or "metrics". Every parser first strips Markdown code fences through
 * CleanJsonResponse. A parser never lets an exception escape; it returns the raw reply or whatever
 * list it had built so far. The class keeps no fields, so its methods can be called in any order
 * and on any instance.
 */
using System.Linq;

namespace valdetor.Studio.ActionSteps.AIReports.ProcessAnalyst
{
    /// <summary>
    /// LLM system prompts and user prompts for each section of the Operational Process Analyst report.
    /// </summary>
    public class ProcessAnalystPrompts
    {
        /// <summary>
        /// Builds the context string containing all analyzed process data.
        /// This is passed to the LLM so it can generate data-driven insights.
        /// </summary>
        public string BuildAnalysisContext(
            ProcessStatistics processStats,
            BottleneckData bottleneckData,
            ReworkData reworkData,
            VariantData variantData,
            ConformanceData conformanceData,
            string datasetName)
        {
            // Sections are appended in a fixed order. The overview and duration blocks are always
            // written, while each later section is written only when its data is present.
            var sb = new System.Text.StringBuilder();

            sb.AppendLine($"# Process Analysis Data: {datasetName}");
            sb.AppendLine();

            // Process Statistics
            sb.AppendLine("## Process Overview");
            // N0 adds group separators and no decimals using the current culture, so 12345 becomes
            // "12,345" under en-US. Activities and variants are printed without formatting.
            sb.AppendLine($"- Total Cases: {processStats.TotalCases:N0}");
            sb.AppendLine($"- Total Events: {processStats.TotalEvents:N0}");
            sb.AppendLine($"- Total Activities: {processStats.TotalActivities}");
            sb.AppendLine($"- Total Process Variants: {processStats.TotalVariants}");
            sb.AppendLine($"- Average Events per Case: {processStats.AverageEventsPerCase:F1}");
            sb.AppendLine();

            sb.AppendLine("## Case Duration");
            // Hour values are turned into readable units by FormatDuration. For example, 0.5
            // becomes "30.0 minutes" and 36 becomes "1.5 days".
            sb.AppendLine($"- Average Duration: {FormatDuration(processStats.AverageCaseDurationHours)}");
            sb.AppendLine($"- Median Duration: {FormatDuration(processStats.MedianCaseDurationHours)}");
            sb.AppendLine($"- Min Duration: {FormatDuration(processStats.MinCaseDurationHours)}");
            sb.AppendLine($"- Max Duration: {FormatDuration(processStats.MaxCaseDurationHours)}");
            sb.AppendLine();

            // Top Activities
            if (processStats.TopActivities.Count > 0)
            {
                sb.AppendLine("## Top Activities (by frequency)");
                // Activities are emitted in the order the list already has, capped at ten. This
                // method does not sort them, so "top" depends on how the caller ordered the list.
                foreach (var activity in processStats.TopActivities.Take(10))
                {
                    sb.AppendLine($"- {activity.Name}: {activity.Count:N0} occurrences, avg duration {activity.AverageDuration.TotalMinutes:F1} min");
                }
                sb.AppendLine();
            }

            // Bottlenecks
            if (bottleneckData.HasBottleneckData && bottleneckData.Bottlenecks.Count > 0)
            {
                sb.AppendLine("## Bottleneck Analysis");

                foreach (var bottleneck in bottleneckData.Bottlenecks.Take(5))
                {
                    // Only the first five bottlenecks are listed. The wait time is shown in
                    // minutes, and the impact score is shown with two decimals.
                    sb.AppendLine($"- {bottleneck.ActivityName}: avg wait {bottleneck.AverageWaitTime.TotalMinutes:F1} min, {bottleneck.OccurrenceCount:N0} occurrences, impact score {bottleneck.ImpactScore:F2}");
                }
                sb.AppendLine();
            }

            // Rework
            if (reworkData.HasReworkData && reworkData.ReworkActivities.Count > 0)
            {
                sb.AppendLine("## Rework Analysis");
                // The P1 format multiplies by 100, so rates must be fractions. For example, 0.125
                // is shown as "12.5%" under en-US.
                sb.AppendLine($"- Overall Rework Rate: {reworkData.OverallReworkRate:P1}");
                foreach (var rework in reworkData.ReworkActivities.Take(5))
                {
                    sb.AppendLine($"- {rework.ActivityName}: {rework.ReworkRate:P1} rework rate, avg {rework.AverageRepeats:F1} repeats per case");
                }
                sb.AppendLine();
            }

            // Variants
            if (variantData.HasVariantData)
            {
                // Unlike the bottleneck and rework sections, this section checks only the flag. It
                // prints counts and concentrations straight from the data without checking any
                // list.
                sb.AppendLine("## Variant Analysis");
                sb.AppendLine($"- Total Variants: {variantData.TotalVariants}");
                sb.AppendLine($"- Top 5 Variants Cover: {variantData.Top5Concentration:P1} of cases");
                sb.AppendLine($"- Top 10 Variants Cover: {variantData.Top10Concentration:P1} of cases");
                sb.AppendLine($"- Happy Path (most common): {variantData.HappyPathPercentage:P1} of cases, {variantData.HappyPathSteps} steps");
                sb.AppendLine();
            }

            // Conformance
            if (conformanceData.HasConformanceData)
            {
                sb.AppendLine("## Conformance Analysis");
                // Violation types are only listed when there are any, at most five, joined by
                // commas. The conformance rate line is written whenever the flag is set.
                sb.AppendLine($"- Conformance Rate: {conformanceData.ConformanceRate:P1}");
                if (conformanceData.ViolationTypes.Count > 0)
                {
                    sb.AppendLine($"- Violation Types: {string.Join(", ", conformanceData.ViolationTypes.Take(5))}");
                }
                sb.AppendLine();
            }

            return sb.ToString();
        }

        private string FormatDuration(double hours)
        {
            // Hours under one are shown as minutes, hours under 24 as hours, and anything else as
            // days. The boundaries are exclusive: 24 gives "1.0 days" and 0 gives "0.0 minutes".
            if (hours < 1)
                return $"{hours * 60:F1} minutes";
            if (hours < 24)
                return $"{hours:F1} hours";
            return $"{hours / 24:F1} days";
        }

        /// <summary>
        /// Gets the system prompt for executive summary generation.
        /// </summary>
        public string GetExecutiveSummarySystemPrompt(string language)
        {
            // The comparison with "en" is exact and case-sensitive. Any other code adds the
            // instruction, and codes missing from GetLanguageName's table are named as English.
            var languageInstruction = language != "en"
                ? $"IMPORTANT: Write the entire response in {GetLanguageName(language)}."
                : "";

            // This is a verbatim interpolated string, so doubled braces become literal JSON braces
            // and doubled quotes become literal quotes. When the language instruction is empty,
            // only a blank gap remains between the rules and the format.
            return $@"You are a senior process mining consultant creating an executive summary for C-level stakeholders.

Your summary should:
1. Start with a clear verdict: Is this process Healthy, Needs Attention, or Critical?
2. Highlight the 3-5 most important findings
3. Quantify impact where possible (time saved, cost reduction potential)
4. Be concise but comprehensive (200-300 words)
5. Focus on business impact, not technical details

{languageInstruction}

Respond with JSON in this exact format:
{{
  ""verdict"": ""Healthy"" or ""Needs Attention"" or ""Critical"",
  ""summary"": ""The complete executive summary text...""
}}";
        }

        /// <summary>
        /// Gets the system prompt for improvement recommendations.
        /// </summary>
        public string GetImprovementsSystemPrompt(string language)
        {
            var languageInstruction = language != "en"
                ? $"IMPORTANT: Write the entire response in {GetLanguageName(language)}."
                : "";

            // The field names in this template must match the names ParseImprovements reads. If a
            // key is renamed here and not there, that field falls back to its default.
            return $@"You are a senior process improvement consultant identifying actionable recommendations.

For each recommendation:
1. Be specific and actionable - avoid vague suggestions
2. Quantify the expected impact when possible
3. Assess both effort level and impact level (Low/Medium/High)
4. Categorize as: Automation, Process Change, Training, Policy, or Technology

Prioritize recommendations by impact (highest impact first).

{languageInstruction}

Respond with JSON in this exact format:
{{
  ""improvements"": [
    {{
      ""priority"": 1,
      ""title"": ""Short title for the improvement"",
      ""description"": ""Detailed description of what to do"",
      ""businessImpact"": ""What business outcome this achieves"",
      ""effortLevel"": ""Low"" or ""Medium"" or ""High"",
      ""impactLevel"": ""Low"" or ""Medium"" or ""High"",
      ""category"": ""Automation"" or ""Process Change"" or ""Training"" or ""Policy"" or ""Technology"",
      ""estimatedSavings"": 0
    }}
  ]
}}";
        }

        /// <summary>
        /// Gets the system prompt for automation opportunities.
        /// </summary>
        public string GetAutomationSystemPrompt(string language)
        {
            var languageInstruction = language != "en"
                ? $"IMPORTANT: Write the entire response in {GetLanguageName(language)}."
                : "";

            // The reply is expected to be a flat array of strings under "opportunities". This is
            // the shape ParseAutomationOpportunities accepts.
            return $@"You are an automation expert identifying RPA and intelligent automation opportunities.

Based on the process data:
1. Identify 3-5 specific automation candidates
2. Consider: high volume, repetitive, rule-based activities
3. Note if activities are good for RPA, AI/ML, or workflow automation
4. Be specific about which activities are candidates

{languageInstruction}

Respond with JSON in this exact format:
{{
  ""opportunities"": [
    ""Specific automation opportunity 1 with activity names"",
    ""Specific automation opportunity 2 with activity names""
  ]
}}";
        }

        /// <summary>
        /// Gets the system prompt for recommended metrics.
        /// </summary>
        public string GetMetricsSystemPrompt(string language)
        {
            var languageInstruction = language != "en"
                ? $"IMPORTANT: Write the entire response in {GetLanguageName(language)}."
                : "";

            // The metric entries are plain strings under "metrics", which ParseRecommendedMetrics
            // reads one by one.
            return $@"You are a process excellence expert recommending KPIs to track in a process mining tool.

Recommend 4-6 metrics that:
1. Are specific to this process (not generic)
2. Can be tracked in valdetor (process mining tool)
3. Will measure improvement progress
4. Include both leading and lagging indicators

{languageInstruction}

Respond with JSON in this exact format:
{{
  ""metrics"": [
    ""Metric Name - Brief description of what it measures""
  ]
}}";
        }

        private string GetLanguageName(string code)
        {
            // The code is lower-cased first, so "DE" also maps to German. Any code not listed,
            // including "en", falls to "English".
            return code.ToLower() switch
            {
                "de" => "German",
                "fr" => "French",
                "es" => "Spanish",
                "it" => "Italian",
                "pt" => "Portuguese",
                "nl" => "Dutch",
                "ja" => "Japanese",
                "zh" => "Chinese",
                "ko" => "Korean",
                _ => "English"
            };
        }

        /// <summary>
        /// Parses the JSON response from LLM for executive summary.
        /// </summary>
        public string ParseExecutiveSummary(string response)
        {
            try
            {
                // When the "summary" key is missing, control falls through and the raw reply is
                // returned. The same happens when the text is not valid JSON or the root is not an
                // object, because the exception is caught.
                var json = System.Text.Json.JsonSerializer.Deserialize<System.Text.Json.JsonElement>(CleanJsonResponse(response));
                if (json.TryGetProperty("summary", out var summary))
                {
                    // A JSON null value yields an empty string. A non-string value makes GetString
                    // throw, and the catch then returns the raw reply.
                    return summary.GetString() ?? string.Empty;
                }
            }
            catch
            {
                // Fall back to raw response
            }
            return response;
        }

        /// <summary>
        /// Parses the JSON response from LLM for improvements.
        /// </summary>
        public System.Collections.Generic.List<ProcessImprovement> ParseImprovements(string response)
        {
            var improvements = new System.Collections.Generic.List<ProcessImprovement>();
            try
            {
                var json = System.Text.Json.JsonSerializer.Deserialize<System.Text.Json.JsonElement>(CleanJsonResponse(response));
                if (json.TryGetProperty("improvements", out var arr) && arr.ValueKind == System.Text.Json.JsonValueKind.Array)
                {
                    foreach (var item in arr.EnumerateArray())
                    {
                        // When "priority" is missing, it defaults to the item's position, so the
                        // third item becomes 3. Missing text fields take the fallback values
                        // shown.
                        improvements.Add(new ProcessImprovement
                        {
                            Priority = GetIntProperty(item, "priority", improvements.Count + 1),
                            Title = GetStringProperty(item, "title") ?? "Untitled",
                            Description = GetStringProperty(item, "description") ?? string.Empty,
                            BusinessImpact = GetStringProperty(item, "businessImpact") ?? string.Empty,
                            EffortLevel = GetStringProperty(item, "effortLevel") ?? "Medium",
                            ImpactLevel = GetStringProperty(item, "impactLevel") ?? "Medium",
                            Category = GetStringProperty(item, "category") ?? "Process Change",
                            EstimatedSavings = GetDecimalProperty(item, "estimatedSavings")
                        });
                    }
                }
            }
            catch
            {
                // Fall back to empty list
            }
            return improvements;
        }

        /// <summary>
        /// Parses the JSON response from LLM for automation opportunities.
        /// </summary>
        public System.Collections.Generic.List<string> ParseAutomationOpportunities(string response)
        {
            var opportunities = new System.Collections.Generic.List<string>();
            try
            {
                var json = System.Text.Json.JsonSerializer.Deserialize<System.Text.Json.JsonElement>(CleanJsonResponse(response));
                if (json.TryGetProperty("opportunities", out var arr) && arr.ValueKind == System.Text.Json.JsonValueKind.Array)
                {
                    foreach (var item in arr.EnumerateArray())
                    {
                        // Items that are not strings, and empty strings, are skipped silently.
                        // Malformed entries therefore shrink the list instead of failing it.
                        if (item.ValueKind == System.Text.Json.JsonValueKind.String)
                        {
                            var text = item.GetString();
                            if (!string.IsNullOrEmpty(text))
                                opportunities.Add(text);
                        }
                    }
                }
            }
            catch
            {
                // Fall back to empty list
            }
            return opportunities;
        }

        /// <summary>
        /// Parses the JSON response from LLM for recommended metrics.
        /// </summary>
        public System.Collections.Generic.List<string> ParseRecommendedMetrics(string response)
        {
            var metrics = new System.Collections.Generic.List<string>();
            try
            {
                var json = System.Text.Json.JsonSerializer.Deserialize<System.Text.Json.JsonElement>(CleanJsonResponse(response));
                if (json.TryGetProperty("metrics", out var arr) && arr.ValueKind == System.Text.Json.JsonValueKind.Array)
                {
                    foreach (var item in arr.EnumerateArray())
                    {
                        // This uses the same filtering as the automation parser. Non-string and
                        // empty entries are dropped.
                        if (item.ValueKind == System.Text.Json.JsonValueKind.String)
                        {
                            var text = item.GetString();
                            if (!string.IsNullOrEmpty(text))
                                metrics.Add(text);
                        }
                    }
                }
            }
            catch
            {
                // Fall back to empty list
            }
            return metrics;
        }

        private string CleanJsonResponse(string response)
        {
            // Only a fence at the very start and at the very end is removed, after trimming
            // whitespace. The "```json" prefix is 7 characters long and "```" is 3.
            var clean = response.Trim();
            if (clean.StartsWith("```json"))
                clean = clean.Substring(7);
            else if (clean.StartsWith("```"))
                clean = clean.Substring(3);
            if (clean.EndsWith("```"))
                clean = clean.Substring(0, clean.Length - 3);
            // Trimming again removes the newlines left next to the fences. For example,
            // "```json\n{...}\n```" becomes "{...}".
            return clean.Trim();
        }

        private string? GetStringProperty(System.Text.Json.JsonElement element, string propertyName)
        {
            // The method returns null when the property is missing, is a JSON null, or is not a
            // string. This lets callers apply their own fallback with ??.
            if (element.TryGetProperty(propertyName, out var prop) && prop.ValueKind == System.Text.Json.JsonValueKind.String)
            {
                return prop.GetString();
            }
            return null;
        }

        private int GetIntProperty(System.Text.Json.JsonElement element, string propertyName, int defaultValue = 0)
        {
            // GetInt32 throws on fractional or out-of-range numbers. That exception is not caught
            // here and reaches the caller's catch.
            if (element.TryGetProperty(propertyName, out var prop) && prop.ValueKind == System.Text.Json.JsonValueKind.Number)
            {
                return prop.GetInt32();
            }
            return defaultValue;
        }

        private decimal? GetDecimalProperty(System.Text.Json.JsonElement element, string propertyName)
        {
            // A missing or non-numeric value gives null, not zero. So a savings figure that is
            // absent stays distinguishable from an explicit 0.
            if (element.TryGetProperty(propertyName, out var prop) && prop.ValueKind == System.Text.Json.JsonValueKind.Number)
            {
                return prop.GetDecimal();
            }
            return null;
        }
    }
}
