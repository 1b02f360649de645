/*
 * Builds prompt text for a language model that writes Standard Operating Procedure content from
 * process-mining figures, and turns the model's JSON replies back into typed SOP objects. There
 * are two routes. In the first, each section has a prompt builder paired with a parser that reads
 * back the exact JSON shape that prompt asks for. In the second, GetSopSystemPrompt and
 * BuildContext request every section at once, and ParseResponse reads the combined reply.
 * ParseResponse falls back to GenerateFallback's template content whenever the reply cannot be
 * read. All members are static and share no state, so calls can happen in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace valdetor.Studio.ActionSteps.AIReports.Sop
{
    /// <summary>
    /// Contains LLM prompt templates for SOP document generation.
    /// </summary>
    public static class SopPrompts
    {
        /// <summary>
        /// Gets the system message for SOP content generation.
        /// </summary>
        public static string GetSystemMessage(string language)
        {
            // Maps a two-letter code to the language name placed in the prompt. Matching is exact
            // and case-sensitive, so "DE", "de-CH" or null all fall through to English.
            var languageName = language switch
            {
                "de" => "German",
                "fr" => "French",
                "es" => "Spanish",
                "it" => "Italian",
                "pt" => "Portuguese",
                "nl" => "Dutch",
                _ => "English"
            };

            // Verbatim interpolated string: doubled quotes become literal quotes, and only
            // {languageName} is substituted.
            return $@"You are a business process documentation expert specializing in creating Standard Operating Procedures (SOPs).
Your task is to generate professional, actionable SOP content based on process mining data.

Guidelines:
- Write in {languageName}
- Use clear, professional language suitable for business documentation
- Focus on practical, actionable instructions
- Be specific and avoid vague generalizations
- Structure content for easy reading and reference
- Consider compliance and audit requirements
- Include measurable criteria where possible

Always respond with valid JSON in the exact format requested.";
        }

        /// <summary>
        /// Gets a focused prompt for generating Purpose and Scope sections.
        /// </summary>
        public static string GetPurposeAndScopePrompt(
            string processName,
            int totalCases,
            int totalActivities,
            List<string> activityNames)
        {
            // Sends at most the first 20 names, serialized as a JSON array, to keep the prompt
            // bounded. With 35 activities, the prompt shows 20 names while totalActivities still
            // reports 35. activityNames must not be null, because Take throws on a null source.
            var activitySample = JsonSerializer.Serialize(activityNames.Take(20));

            // N0 formats with the current culture's group separator and no decimals, so 12345
            // becomes "12,345" under an English culture. Doubled braces emit the literal JSON
            // braces of the requested shape.
            return $@"Generate the Purpose and Scope section for an SOP document.

Process Name: {processName}
Total Cases Analyzed: {totalCases:N0}
Total Unique Activities: {totalActivities}
Sample Activities: {activitySample}

Generate a JSON response with this exact structure:
{{
  ""purpose"": ""A clear statement of why this SOP exists and what it aims to achieve (2-3 sentences)"",
  ""scope"": ""What this SOP covers and does not cover, including any boundaries or limitations (2-3 sentences)"",
  ""objectives"": [
    ""First measurable objective"",
    ""Second measurable objective"",
    ""Third measurable objective""
  ]
}}

Focus on:
- Business value and compliance requirements
- Clear boundaries of what the procedure covers
- Measurable outcomes";
        }

        /// <summary>
        /// Parses JSON response for Purpose and Scope.
        /// </summary>
        public static (string Purpose, string Scope, List<string> Objectives) ParsePurposeAndScope(string json)
        {
            // All-or-nothing: any exception discards whatever was already read, and the caller
            // gets the empty tuple instead of a partial one.
            try
            {
                // Throws on null or malformed text; the surrounding catch turns that into the
                // empty result.
                using var doc = JsonDocument.Parse(json);
                var root = doc.RootElement;

                // A missing property yields "", and so does a JSON null, because GetString returns
                // null for it. A number or object here throws, because GetString only accepts
                // strings or null, and the whole parse then fails.
                var purpose = root.TryGetProperty("purpose", out var purposeEl)
                    ? purposeEl.GetString() ?? ""
                    : "";

                var scope = root.TryGetProperty("scope", out var scopeEl)
                    ? scopeEl.GetString() ?? ""
                    : "";

                // Objectives keep the reply's order; null and empty entries are skipped, so three
                // requested objectives may come back as fewer.
                var objectives = new List<string>();
                if (root.TryGetProperty("objectives", out var objectivesEl))
                {
                    // EnumerateArray throws if "objectives" is not an array, which sends the whole
                    // parse to the catch.
                    foreach (var item in objectivesEl.EnumerateArray())
                    {
                        var objective = item.GetString();
                        if (!string.IsNullOrEmpty(objective))
                        {
                            objectives.Add(objective);
                        }
                    }
                }

                return (purpose, scope, objectives);
            }
            catch
            {
                // Callers can detect a failed parse only by the empty strings and list, since no
                // exception escapes.
                return ("", "", new List<string>());
            }
        }

        /// <summary>
        /// Gets a focused prompt for generating Definitions.
        /// </summary>
        public static string GetDefinitionsPrompt(
            string processName,
            List<string> activityNames)
        {
            // Unlike the other prompts, every activity name is sent with no cap, so prompt length
            // grows with the size of the process.
            var activitySample = JsonSerializer.Serialize(activityNames);

            // Asks for a "definitions" array of term/definition objects, the shape
            // ParseDefinitions expects.
            return $@"Generate key term definitions for an SOP document.

Process Name: {processName}
Activities in the Process: {activitySample}

Based on these activity names, identify and define 5-10 key terms that would help readers understand this process.
Include any domain-specific terminology, acronyms, or technical terms implied by the activity names.

Generate a JSON response with this exact structure:
{{
  ""definitions"": [
    {{
      ""term"": ""Term name"",
      ""definition"": ""Clear, concise definition""
    }}
  ]
}}

Focus on:
- Terms that appear in activity names
- Industry-standard terminology
- Acronyms and abbreviations
- Process-specific concepts";
        }

        /// <summary>
        /// Parses JSON response for Definitions.
        /// </summary>
        public static List<SopDefinition> ParseDefinitions(string json)
        {
            // The list is created outside the try, so entries added before a failure are still
            // returned. If the third element is not an object, the first two definitions survive.
            var definitions = new List<SopDefinition>();

            try
            {
                using var doc = JsonDocument.Parse(json);
                var root = doc.RootElement;

                if (root.TryGetProperty("definitions", out var definitionsEl))
                {
                    foreach (var item in definitionsEl.EnumerateArray())
                    {
                        // TryGetProperty throws when the array element is not a JSON object, which
                        // ends the loop through the empty catch.
                        var term = item.TryGetProperty("term", out var termEl) ? termEl.GetString() ?? "" : "";
                        var definition = item.TryGetProperty("definition", out var defEl) ? defEl.GetString() ?? "" : "";

                        // Both fields are required here; an entry with a term but no definition is
                        // dropped. ParseResponse, by contrast, keeps such entries.
                        if (!string.IsNullOrEmpty(term) && !string.IsNullOrEmpty(definition))
                        {
                            definitions.Add(new SopDefinition { Term = term, Definition = definition });
                        }
                    }
                }
            }
            catch { }

            // Returns an empty list for malformed JSON or a missing "definitions" key, and never
            // null.
            return definitions;
        }

        /// <summary>
        /// Gets a focused prompt for generating Activity Descriptions.
        /// </summary>
        public static string GetActivityDescriptionsPrompt(
            string processName,
            List<SopActivity> activities)
        {
            // Each activity is projected to a small anonymous object. A positive average duration
            // is shown in whole minutes, so 90.6 minutes becomes "91 minutes". Zero or negative
            // durations become "N/A", and a null resource becomes "Various". The full list is
            // sent, with no cap.
            var activityData = JsonSerializer.Serialize(activities.Select(a => new
            {
                name = a.Name,
                frequency = a.Frequency,
                avgDuration = a.AverageDuration.TotalMinutes > 0 ? $"{a.AverageDuration.TotalMinutes:F0} minutes" : "N/A",
                primaryResource = a.PrimaryResource ?? "Various"
            }).ToList());

            // Asks for an object keyed by activity name; ParseActivityDescriptions relies on those
            // keys matching the names given here.
            return $@"Generate step-by-step procedure descriptions for each activity in the process.

Process Name: {processName}
Activities: {activityData}

For each activity, generate a detailed procedure description that could be followed by someone performing this task.

Generate a JSON response with this exact structure:
{{
  ""activities"": {{
    ""Activity Name 1"": ""Detailed step-by-step description of how to perform this activity, including any key considerations, inputs required, and expected outputs."",
    ""Activity Name 2"": ""Description for activity 2...""
  }}
}}

Guidelines:
- Each description should be 2-4 sentences
- Include what triggers the activity
- Mention key inputs and outputs
- Note any dependencies or prerequisites
- Use action verbs (Review, Verify, Submit, etc.)";
        }

        /// <summary>
        /// Parses JSON response for Activity Descriptions.
        /// </summary>
        public static Dictionary<string, string> ParseActivityDescriptions(string json)
        {
            // Keys are whatever property names the model returns; nothing checks them against the
            // activities that were sent.
            var descriptions = new Dictionary<string, string>();

            try
            {
                using var doc = JsonDocument.Parse(json);
                var root = doc.RootElement;

                if (root.TryGetProperty("activities", out var activitiesEl))
                {
                    // EnumerateObject throws if "activities" is an array or a scalar; the catch
                    // then returns what was collected so far, which is nothing at that point.
                    foreach (var property in activitiesEl.EnumerateObject())
                    {
                        // A non-string value, such as a nested object, makes GetString throw,
                        // which stops parsing and keeps only the earlier entries.
                        var desc = property.Value.GetString();
                        if (!string.IsNullOrEmpty(desc))
                        {
                            // The indexer overwrites existing entries, so if a name repeats in the
                            // reply, the later value wins.
                            descriptions[property.Name] = desc;
                        }
                    }
                }
            }
            catch { }

            return descriptions;
        }

        /// <summary>
        /// Gets a focused prompt for generating KPIs.
        /// </summary>
        public static string GetKpisPrompt(
            string processName,
            int totalCases,
            int totalActivities,
            double happyPathPercentage,
            TimeSpan averageCycletime)
        {
            // P0 expects a fraction: 0.42 prints as "42%" (with culture-specific spacing), so
            // passing 42 would print "4,200%". TotalDays with F1 turns 36 hours into "1.5 days".
            return $@"Generate Key Performance Indicators (KPIs) for monitoring this business process.

Process Name: {processName}
Current Metrics:
- Total Cases: {totalCases:N0}
- Total Activities: {totalActivities}
- Happy Path Conformance: {happyPathPercentage:P0}
- Average Cycle Time: {averageCycletime.TotalDays:F1} days

Generate 4-6 KPIs that would help measure and improve this process.

Generate a JSON response with this exact structure:
{{
  ""kpis"": [
    {{
      ""name"": ""KPI Name"",
      ""description"": ""What this KPI measures and why it matters"",
      ""target"": ""Specific target value (e.g., >95%, <2 days)"",
      ""frequency"": ""How often to measure (Daily, Weekly, Monthly)""
    }}
  ]
}}

Focus on:
- Cycle time and efficiency
- Quality and accuracy
- Compliance and conformance
- Resource utilization
- Customer satisfaction indicators";
        }

        /// <summary>
        /// Parses JSON response for KPIs.
        /// </summary>
        public static List<SopKpi> ParseKpis(string json)
        {
            // Collects KPIs incrementally, so a failure part-way keeps the KPIs read before it.
            var kpis = new List<SopKpi>();

            try
            {
                using var doc = JsonDocument.Parse(json);
                var root = doc.RootElement;

                if (root.TryGetProperty("kpis", out var kpisEl))
                {
                    // Missing description, target or frequency become "", so a KPI may come back
                    // with only a name.
                    foreach (var item in kpisEl.EnumerateArray())
                    {
                        var name = item.TryGetProperty("name", out var nameEl) ? nameEl.GetString() ?? "" : "";
                        var desc = item.TryGetProperty("description", out var descEl) ? descEl.GetString() ?? "" : "";
                        var target = item.TryGetProperty("target", out var targetEl) ? targetEl.GetString() ?? "" : "";
                        var freq = item.TryGetProperty("frequency", out var freqEl) ? freqEl.GetString() ?? "" : "";

                        // Name is the only required field; an entry without a name is dropped
                        // silently.
                        if (!string.IsNullOrEmpty(name))
                        {
                            kpis.Add(new SopKpi
                            {
                                Name = name,
                                Description = desc,
                                Target = target,
                                MeasurementFrequency = freq
                            });
                        }
                    }
                }
            }
            catch { }

            // The Current field is never set on this route; only ParseResponse reads a "current"
            // value.
            return kpis;
        }

        /// <summary>
        /// Gets a focused prompt for generating Risks and Controls.
        /// </summary>
        public static string GetRisksAndControlsPrompt(
            string processName,
            List<string> activityNames,
            int variantCount,
            double happyPathPercentage)
        {
            // Caps the list at the first 15 activity names, fewer than the 20 used for the purpose
            // prompt.
            var activityList = JsonSerializer.Serialize(activityNames.Take(15));

            // Gives variant count and conformance so the model can weigh deviation risk. The
            // impact field combines a level and an explanation in one string.
            return $@"Generate a risk assessment with recommended controls for this business process.

Process Name: {processName}
Activities: {activityList}
Process Variants: {variantCount} different execution paths
Happy Path Conformance: {happyPathPercentage:P0}

Based on this process data, identify 4-6 potential risks and recommend controls to mitigate them.

Generate a JSON response with this exact structure:
{{
  ""risks"": [
    {{
      ""description"": ""Description of the risk"",
      ""impact"": ""High/Medium/Low - explanation of potential impact"",
      ""control"": ""Recommended control or mitigation measure""
    }}
  ]
}}

Consider:
- Process deviation risks (many variants suggest process instability)
- Compliance and regulatory risks
- Operational efficiency risks
- Data quality risks
- Resource and capacity risks
- Handoff and communication risks";
        }

        /// <summary>
        /// Parses JSON response for Risks and Controls.
        /// </summary>
        public static List<SopRisk> ParseRisksAndControls(string json)
        {
            // Like the other list parsers, this returns partial results on failure and an empty
            // list when "risks" is absent.
            var risks = new List<SopRisk>();

            try
            {
                using var doc = JsonDocument.Parse(json);
                var root = doc.RootElement;

                if (root.TryGetProperty("risks", out var risksEl))
                {
                    foreach (var item in risksEl.EnumerateArray())
                    {
                        // This route reads no likelihood or owner, so those SopRisk fields keep
                        // their defaults.
                        var desc = item.TryGetProperty("description", out var descEl) ? descEl.GetString() ?? "" : "";
                        var impact = item.TryGetProperty("impact", out var impactEl) ? impactEl.GetString() ?? "" : "";
                        var control = item.TryGetProperty("control", out var controlEl) ? controlEl.GetString() ?? "" : "";

                        // A risk is kept only if it has a description; impact and control may be
                        // empty.
                        if (!string.IsNullOrEmpty(desc))
                        {
                            risks.Add(new SopRisk
                            {
                                Description = desc,
                                Impact = impact,
                                Control = control
                            });
                        }
                    }
                }
            }
            catch { }

            // Never returns null; callers can check Count to tell whether anything was parsed.
            return risks;
        }

        /// <summary>
        /// Gets a focused prompt for generating Process Overview.
        /// </summary>
        public static string GetProcessOverviewPrompt(
            string processName,
            int totalCases,
            int totalActivities,
            List<string> happyPathActivities,
            double happyPathPercentage)
        {
            // The whole happy-path sequence is serialized in order, with no cap, so a long path
            // makes a long prompt.
            var flowSteps = JsonSerializer.Serialize(happyPathActivities);

            // Asks for one overview string plus two string arrays, read back by
            // ParseProcessOverview.
            return $@"Generate a process overview description for an SOP document.

Process Name: {processName}
Total Cases Analyzed: {totalCases:N0}
Total Unique Activities: {totalActivities}
Most Common Path (Happy Path): {flowSteps}
Happy Path Frequency: {happyPathPercentage:P0} of all cases

Generate a JSON response with this exact structure:
{{
  ""overview"": ""A comprehensive overview paragraph (3-5 sentences) describing what this process does, its purpose, and how it typically flows from start to finish."",
  ""triggerEvents"": [
    ""Event that triggers the start of this process"",
    ""Alternative trigger event if applicable""
  ],
  ""endConditions"": [
    ""Condition that indicates successful completion"",
    ""Alternative end state if applicable""
  ]
}}

Focus on:
- Business context and value
- Main flow of the process
- Key decision points
- Expected outcomes";
        }

        /// <summary>
        /// Parses JSON response for Process Overview.
        /// </summary>
        public static (string Overview, List<string> TriggerEvents, List<string> EndConditions) ParseProcessOverview(string json)
        {
            // All-or-nothing like ParsePurposeAndScope: a bad endConditions element also throws
            // away an overview that was already read.
            try
            {
                using var doc = JsonDocument.Parse(json);
                var root = doc.RootElement;

                var overview = root.TryGetProperty("overview", out var overviewEl)
                    ? overviewEl.GetString() ?? ""
                    : "";

                var triggerEvents = new List<string>();
                if (root.TryGetProperty("triggerEvents", out var triggersEl))
                {
                    // Null and empty entries are skipped; a non-string entry throws and triggers
                    // the empty result.
                    foreach (var item in triggersEl.EnumerateArray())
                    {
                        var trigger = item.GetString();
                        if (!string.IsNullOrEmpty(trigger)) triggerEvents.Add(trigger);
                    }
                }

                var endConditions = new List<string>();
                if (root.TryGetProperty("endConditions", out var endsEl))
                {
                    foreach (var item in endsEl.EnumerateArray())
                    {
                        var end = item.GetString();
                        if (!string.IsNullOrEmpty(end)) endConditions.Add(end);
                    }
                }

                // Both lists may be empty even on success when the model omits the arrays.
                return (overview, triggerEvents, endConditions);
            }
            catch
            {
                // The empty overview string is the caller's signal that parsing failed.
                return ("", new List<string>(), new List<string>());
            }
        }

        /// <summary>
        /// Gets the system prompt for generating the complete SOP content in a single response.
        /// </summary>
        public static string GetSopSystemPrompt(string language)
        {
            // Same mapping as GetSystemMessage; an unrecognised or null code gives English.
            var languageName = language switch
            {
                "de" => "German",
                "fr" => "French",
                "es" => "Spanish",
                "it" => "Italian",
                "pt" => "Portuguese",
                "nl" => "Dutch",
                _ => "English"
            };

            // The single-response schema asks for richer entries than the per-section prompts:
            // activityDetails objects with steps, inputs and outputs; KPIs with a "current"
            // baseline; and risks with likelihood and owner. ParseResponse reads exactly these
            // keys.
            return $@"You are a business process documentation expert specializing in creating Standard Operating Procedures (SOPs).
Your task is to generate professional, actionable SOP content based on process mining data.

Guidelines:
- Write in {languageName}
- Use clear, professional language suitable for business documentation
- Focus on practical, actionable instructions
- Be specific and avoid vague generalizations
- Structure content for easy reading and reference
- Consider compliance and audit requirements
- Include measurable criteria where possible

Generate a comprehensive SOP content package in JSON format with the following structure:
{{
  ""purposeAndScope"": ""Clear statement of the SOP's purpose and what it covers (2-3 paragraphs)"",
  ""processOverview"": ""Description of the overall process flow and business context (2-3 paragraphs)"",
  ""definitions"": [
    {{ ""term"": ""Term 1"", ""definition"": ""Definition of term 1"" }},
    {{ ""term"": ""Term 2"", ""definition"": ""Definition of term 2"" }}
  ],
  ""activityDetails"": {{
    ""Activity Name 1"": {{
      ""description"": ""Brief description of what this step involves (1-2 sentences)"",
      ""proceduralSteps"": [
        ""Step 1: First action to take"",
        ""Step 2: Second action to take"",
        ""Step 3: Third action to take""
      ],
      ""inputs"": [""Input document or data required""],
      ""outputs"": [""Output document or result produced""]
    }}
  }},
  ""kpis"": [
    {{ ""name"": ""KPI Name"", ""description"": ""What it measures"", ""current"": ""Current baseline value from data"", ""target"": ""Target value"", ""frequency"": ""Measurement frequency"" }}
  ],
  ""risks"": [
    {{ ""description"": ""Risk description"", ""likelihood"": ""High/Medium/Low"", ""impact"": ""High/Medium/Low"", ""control"": ""Recommended control"", ""owner"": ""Role responsible"" }}
  ]
}}

IMPORTANT for activityDetails:
- Each activity MUST have 3-5 procedural sub-steps using imperative voice (e.g., ""Review the document"", ""Verify the information"")
- Include at least one input and one output per activity
- Keep descriptions actionable and specific

Respond ONLY with valid JSON.";
        }

        /// <summary>
        /// Builds the context data for SOP generation.
        /// </summary>
        public static string BuildContext(
            string processName,
            List<SopActivity> activities,
            List<SopRole> roles,
            SopProcessFlow processFlow)
        {
            // Keeps the first 20 activities in the order given, formatted as in
            // GetActivityDescriptionsPrompt, and materialised with ToList before serialization.
            var activityData = activities.Select(a => new
            {
                name = a.Name,
                frequency = a.Frequency,
                avgDuration = a.AverageDuration.TotalMinutes > 0 ? $"{a.AverageDuration.TotalMinutes:F0} minutes" : "N/A",
                primaryResource = a.PrimaryResource ?? "Various"
            }).Take(20).ToList();

            // At most 10 roles. Percentage uses P0, so 0.25 is shown as "25%".
            var roleData = roles.Select(r => new
            {
                name = r.Name,
                activityCount = r.ActivityCount,
                percentage = $"{r.Percentage:P0}"
            }).Take(10).ToList();

            // The headings report full counts while the JSON shows capped lists: with 30
            // activities, the heading says "30 total" over 20 entries. Only the first 10
            // happy-path activities are joined with " -> ". processFlow and its
            // HappyPathActivities must be non-null.
            return $@"Process Name: {processName}

Activities ({activities.Count} total):
{JsonSerializer.Serialize(activityData, new JsonSerializerOptions { WriteIndented = true })}

Roles ({roles.Count} total):
{JsonSerializer.Serialize(roleData, new JsonSerializerOptions { WriteIndented = true })}

Process Flow:
- Total Variants: {processFlow.TotalVariants}
- Happy Path Steps: {processFlow.HappyPathSteps}
- Happy Path Coverage: {processFlow.HappyPathPercentage:P0}
- Happy Path Activities: {string.Join(" -> ", processFlow.HappyPathActivities.Take(10))}

Generate comprehensive SOP content for this process.";
        }

        /// <summary>
        /// Parses the LLM JSON response into SOP content.
        /// </summary>
        public static SopLlmContent ParseResponse(
            string json,
            List<SopActivity> activities)
        {
            // Starts from a fresh SopLlmContent that is filled section by section. It is replaced
            // entirely if anything in the try fails.
            var result = new SopLlmContent();

            try
            {
                // Strips Markdown code fences around the JSON. For example, "```json\n{...}\n```"
                // loses "```json" at the front and "```" at the end, and Trim then leaves "{...}".
                // The "```json" check must come before the plain "```" check, or the word "json"
                // would be left in front of the brace.
                var cleanJson = json.Trim();
                if (cleanJson.StartsWith("```json"))
                    cleanJson = cleanJson.Substring(7);
                if (cleanJson.StartsWith("```"))
                    cleanJson = cleanJson.Substring(3);
                if (cleanJson.EndsWith("```"))
                    cleanJson = cleanJson.Substring(0, cleanJson.Length - 3);
                cleanJson = cleanJson.Trim();

                // A null json makes Trim throw before this point, and malformed JSON throws here;
                // both lead to the fallback content.
                using var doc = JsonDocument.Parse(cleanJson);
                var root = doc.RootElement;

                if (root.TryGetProperty("purposeAndScope", out var purposeEl))
                    result.PurposeAndScope = purposeEl.GetString() ?? "";

                if (root.TryGetProperty("processOverview", out var overviewEl))
                    result.ProcessOverview = overviewEl.GetString() ?? "";

                // The ValueKind guard skips a "definitions" value that is not an array instead of
                // throwing. Elements that are not objects still throw in TryGetProperty.
                if (root.TryGetProperty("definitions", out var definitionsEl) &&
                    definitionsEl.ValueKind == JsonValueKind.Array)
                {
                    foreach (var defEl in definitionsEl.EnumerateArray())
                    {
                        var term = defEl.TryGetProperty("term", out var te) ? te.GetString() ?? "" : "";
                        var definition = defEl.TryGetProperty("definition", out var de) ? de.GetString() ?? "" : "";
                        // Only the term is required here, so a term with an empty definition is
                        // kept. ParseDefinitions would drop it.
                        if (!string.IsNullOrEmpty(term))
                            result.Definitions.Add(new SopDefinition { Term = term, Definition = definition });
                    }
                }

                // Each property name under activityDetails becomes a key in both ActivityDetails
                // and ActivityDescriptions.
                if (root.TryGetProperty("activityDetails", out var detailsEl) &&
                    detailsEl.ValueKind == JsonValueKind.Object)
                {
                    foreach (var prop in detailsEl.EnumerateObject())
                    {
                        var detail = new SopActivityDetail();
                        var v = prop.Value;
                        // A non-object value, such as a plain string, still produces an entry with
                        // whatever defaults a new SopActivityDetail has; the value's text is not
                        // used.
                        if (v.ValueKind == JsonValueKind.Object)
                        {
                            detail.Description = v.TryGetProperty("description", out var descEl) ? descEl.GetString() ?? "" : "";
                            if (v.TryGetProperty("proceduralSteps", out var stepsEl) && stepsEl.ValueKind == JsonValueKind.Array)
                                foreach (var step in stepsEl.EnumerateArray()) { var s = step.GetString(); if (!string.IsNullOrEmpty(s)) detail.ProceduralSteps.Add(s); }
                            if (v.TryGetProperty("inputs", out var inputsEl) && inputsEl.ValueKind == JsonValueKind.Array)
                                foreach (var input in inputsEl.EnumerateArray()) { var s = input.GetString(); if (!string.IsNullOrEmpty(s)) detail.Inputs.Add(s); }
                            if (v.TryGetProperty("outputs", out var outputsEl) && outputsEl.ValueKind == JsonValueKind.Array)
                                foreach (var output in outputsEl.EnumerateArray()) { var s = output.GetString(); if (!string.IsNullOrEmpty(s)) detail.Outputs.Add(s); }
                        }
                        // Writing both dictionaries together keeps each detail's description
                        // mirrored under the same key. A repeated name overwrites the earlier
                        // entry.
                        result.ActivityDetails[prop.Name] = detail;
                        result.ActivityDescriptions[prop.Name] = detail.Description;
                    }
                }

                // "activityDescriptions" is not in GetSopSystemPrompt's schema and is read only if
                // present. It can only add names that activityDetails did not already supply.
                if (root.TryGetProperty("activityDescriptions", out var descriptionsEl) &&
                    descriptionsEl.ValueKind == JsonValueKind.Object)
                {
                    foreach (var prop in descriptionsEl.EnumerateObject())
                    {
                        var desc = prop.Value.GetString();
                        // Descriptions from activityDetails take precedence: a name already
                        // present, even with an empty description, is not replaced.
                        if (!string.IsNullOrEmpty(desc) && !result.ActivityDescriptions.ContainsKey(prop.Name))
                            result.ActivityDescriptions[prop.Name] = desc;
                    }
                }

                // Same shape as the per-section KPI parser, plus the "current" baseline; only a
                // non-empty name is required.
                if (root.TryGetProperty("kpis", out var kpisEl) && kpisEl.ValueKind == JsonValueKind.Array)
                {
                    foreach (var kpiEl in kpisEl.EnumerateArray())
                    {
                        var name = kpiEl.TryGetProperty("name", out var ne) ? ne.GetString() ?? "" : "";
                        var desc = kpiEl.TryGetProperty("description", out var de) ? de.GetString() ?? "" : "";
                        var current = kpiEl.TryGetProperty("current", out var ce) ? ce.GetString() ?? "" : "";
                        var target = kpiEl.TryGetProperty("target", out var te) ? te.GetString() ?? "" : "";
                        var freq = kpiEl.TryGetProperty("frequency", out var fe) ? fe.GetString() ?? "" : "";
                        if (!string.IsNullOrEmpty(name))
                            result.Kpis.Add(new SopKpi { Name = name, Description = desc, Current = current, Target = target, MeasurementFrequency = freq });
                    }
                }

                if (root.TryGetProperty("risks", out var risksEl) && risksEl.ValueKind == JsonValueKind.Array)
                {
                    foreach (var riskEl in risksEl.EnumerateArray())
                    {
                        var desc = riskEl.TryGetProperty("description", out var de) ? de.GetString() ?? "" : "";
                        var likelihood = riskEl.TryGetProperty("likelihood", out var le) ? le.GetString() ?? "" : "";
                        var impact = riskEl.TryGetProperty("impact", out var ie) ? ie.GetString() ?? "" : "";
                        var control = riskEl.TryGetProperty("control", out var ce) ? ce.GetString() ?? "" : "";
                        // A missing owner and a JSON null owner both become "TBD". An explicit
                        // empty string stays "", and a non-string value throws into the fallback.
                        var owner = riskEl.TryGetProperty("owner", out var oe) ? oe.GetString() ?? "TBD" : "TBD";
                        if (!string.IsNullOrEmpty(desc))
                            result.RisksAndControls.Add(new SopRisk { Description = desc, Likelihood = likelihood, Impact = impact, Control = control, Owner = owner });
                    }
                }
            }
            catch
            {
                // Any failure anywhere in parsing discards everything read so far. The result is
                // replaced with template content built under the generic name "Process" and an
                // empty role list.
                result = GenerateFallback("Process", activities, new List<SopRole>());
            }

            // Runs after both the success path and the fallback path. Every activity in the list
            // then has an ActivityDetails entry, and also an ActivityDescriptions entry. Names the
            // model returned that are not in the list are kept as they are.
            foreach (var activity in activities)
            {
                // Only activities the model skipped get the generic five-step template.
                // Model-supplied details are never overwritten, and after the fallback nothing is
                // added because every name is already present.
                if (!result.ActivityDetails.ContainsKey(activity.Name))
                {
                    result.ActivityDetails[activity.Name] = new SopActivityDetail
                    {
                        Description = $"Execute the {activity.Name} activity according to established guidelines.",
                        ProceduralSteps = new List<string> { $"1. Review all prerequisites for {activity.Name}", $"2. Execute the {activity.Name} according to standard procedures", "3. Verify the output meets quality requirements", "4. Document any issues or deviations", "5. Proceed to the next step or escalate if needed" },
                        Inputs = new List<string> { "[Specify required input documents or data]" },
                        Outputs = new List<string> { "[Specify output documents or results]" }
                    };
                }
                // This fills only a missing description, so text that came from
                // "activityDescriptions" stays even when the detail beside it is the template.
                if (!result.ActivityDescriptions.ContainsKey(activity.Name))
                    result.ActivityDescriptions[activity.Name] = result.ActivityDetails[activity.Name].Description;
            }

            // The returned content is never null: on failure, the caller gets template content
            // rather than an exception.
            return result;
        }

        /// <summary>
        /// Generates fallback content when LLM is not available.
        /// </summary>
        public static SopLlmContent GenerateFallback(string processName, List<SopActivity> activities, List<SopRole> roles)
        {
            // Builds complete, deterministic content without any model call. The same inputs
            // always give the same text.
            var result = new SopLlmContent();

            result.PurposeAndScope = $"This Standard Operating Procedure (SOP) defines the step-by-step process for {processName}. " +
                "It establishes consistent procedures to ensure quality, compliance, and efficiency across all process executions. " +
                "This document applies to all personnel involved in the execution of this process.";

            result.ProcessOverview = $"The {processName} process consists of {activities.Count} distinct activities. " +
                "This SOP provides detailed instructions for each activity, including responsibilities, inputs, outputs, " +
                "and quality checks. Adherence to this procedure ensures consistent outcomes and supports continuous improvement efforts.";

            // Three generic definitions that do not depend on the process data.
            result.Definitions = new List<SopDefinition>
            {
                new SopDefinition { Term = "SOP", Definition = "Standard Operating Procedure - a documented set of step-by-step instructions" },
                new SopDefinition { Term = "Process Owner", Definition = "The individual accountable for the overall performance of this process" },
                new SopDefinition { Term = "Compliance", Definition = "Adherence to regulatory requirements and internal policies" }
            };

            foreach (var activity in activities)
            {
                // N0 groups digits by the current culture, so a frequency of 1234 reads
                // "approximately 1,234 times". The same string is used as both the description and
                // the detail description.
                var description = $"Execute the {activity.Name} activity. " +
                    $"This step occurs approximately {activity.Frequency:N0} times in the analyzed data.";
                result.ActivityDescriptions[activity.Name] = description;

                // Steps carry their own "1." to "5." prefixes. The bracketed inputs and outputs
                // are placeholders meant to be replaced by whoever edits the SOP.
                result.ActivityDetails[activity.Name] = new SopActivityDetail
                {
                    Description = description,
                    ProceduralSteps = new List<string>
                    {
                        $"1. Review all prerequisites for {activity.Name}",
                        $"2. Gather required inputs and verify completeness",
                        $"3. Execute the {activity.Name} according to standard procedures",
                        $"4. Verify the output meets quality requirements",
                        $"5. Document completion and proceed to next step"
                    },
                    Inputs = new List<string> { "[Specify required input documents or data]" },
                    Outputs = new List<string> { "[Specify output documents or results]" }
                };
            }

            // Three fixed KPIs whose Current values are placeholders, since no metrics are passed
            // in.
            result.Kpis = new List<SopKpi>
            {
                new SopKpi
                {
                    Name = "Cycle Time",
                    Description = "End-to-end process duration from initiation to completion",
                    Current = "[Calculate from data]",
                    Target = "Reduce by 10% from baseline",
                    MeasurementFrequency = "Weekly"
                },
                new SopKpi
                {
                    Name = "First-Time-Right Rate",
                    Description = "Percentage of cases completed without rework",
                    Current = "[Calculate from data]",
                    Target = ">95%",
                    MeasurementFrequency = "Monthly"
                },
                new SopKpi
                {
                    Name = "Compliance Rate",
                    Description = "Percentage of cases following the standard procedure",
                    Current = "[Calculate from data]",
                    Target = ">90%",
                    MeasurementFrequency = "Monthly"
                }
            };

            // Three fixed risks, all with owner "TBD", matching the default ParseResponse uses
            // when the model omits an owner.
            result.RisksAndControls = new List<SopRisk>
            {
                new SopRisk
                {
                    Description = "Process deviation due to unclear instructions",
                    Likelihood = "Medium",
                    Impact = "Medium",
                    Control = "Regular training and documentation updates",
                    Owner = "TBD"
                },
                new SopRisk
                {
                    Description = "Missing or incomplete input data",
                    Likelihood = "Medium",
                    Impact = "High",
                    Control = "Input validation checks at process start",
                    Owner = "TBD"
                },
                new SopRisk
                {
                    Description = "Resource unavailability",
                    Likelihood = "Low",
                    Impact = "Medium",
                    Control = "Cross-training and backup assignments",
                    Owner = "TBD"
                }
            };

            // Every activity has a matching pair of entries in ActivityDescriptions and
            // ActivityDetails; an empty activity list gives empty dictionaries but still fills
            // every other section.
            return result;
        }
    }
}
