/*
 * Builds text prompts from process-mining statistics and sends each one, with a fixed system
 * prompt, to the tenant's language-model service. The JSON reply is turned into a typed suggestion
 * for a setup wizard. Every public Suggest method follows the same path: check the input, build a
 * user prompt with the matching private Build method, call CallLlmAsync with the matching
 * system-prompt constant, then map the outcome. CallLlmAsync reads the shared static connection
 * string, creates a service for each call, sends one system message and one user message, and
 * passes the reply to ParseJsonResponse, which strips code fences or surrounding prose before
 * deserializing. Case-closure and process-information requests report failures as Fail results
 * with a message, while the other five Suggest methods return null. The class keeps no state of
 * its own apart from the static logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using valdetor.DatabaseRepository.Implementation;
using valdetor.Engine.Llm.Models;
using valdetor.Studio.CoPilot.Services;
using Serilog;

namespace valdetor.Studio.Shared.Services.WizardLlm
{
    /// <summary>
    /// Service for AI-assisted wizard field suggestions.
    /// Analyzes activities and generates intelligent suggestions for wizard configuration.
    /// Uses the same LLM provider pattern as the CoPilot.
    /// </summary>
    public static class WizardLlm
    {
        /// <summary>
        /// Checks if LLM service is available for the current tenant.
        /// </summary>
        public static async Task<bool> IsAvailableAsync(Guid tenantId)
        {
            // Any exception from reading the connection string or creating the service is logged
            // and reported as false rather than passed to the caller. A full service is built only
            // to test that one can be built and is then dropped, so each check repeats the setup
            // work that CallLlmAsync does again for a real request.
            try
            {
                // The connection string is a static value shared by the whole process. When it is
                // null or empty, no service can be built, so the check answers false without
                // calling the factory.
                var connectionString = ValdetorDatabase.StaticConnectionString;
                if (string.IsNullOrEmpty(connectionString))
                    return false;

                var result = await LlmServiceHelper.CreateServiceAsync(connectionString, tenantId);
                // Availability needs both the success flag and a non-null service instance, the
                // same test CallLlmAsync applies before it sends anything.
                return result.Success && result.Service != null;
            }
            catch (Exception ex)
            {
                WizardLlm.Logger.Warning(ex, "Error checking LLM availability for tenant {TenantId}", tenantId);
                return false;
            }
        }

        /// <summary>
        /// Shared request path for every Suggest method: it checks configuration, builds the
        /// tenant's service, sends a two-message request and parses the reply into T. Each failure,
        /// including cancellation and unexpected exceptions, comes back as a Fail result with a
        /// user-facing message, so callers only inspect Success and ErrorMessage and never need
        /// their own try block. T is limited to reference types because ParseJsonResponse signals a
        /// failed parse with a null result.
        /// </summary>
        private static async Task<LlmCallResult<T>> CallLlmAsync<T>(
            Guid tenantId,
            string systemPrompt,
            string userPrompt,
            CancellationToken cancellationToken = default)
            where T : class
        {
            try
            {
                // Checked on every call because the static value may not be set. Returning Fail
                // here keeps an empty string away from the service factory and gives the wizard a
                // readable configuration message.
                var connectionString = ValdetorDatabase.StaticConnectionString;
                if (string.IsNullOrEmpty(connectionString))
                {
                    WizardLlm.Logger.Warning("Database connection string not available for LLM service");
                    return LlmCallResult<T>.Fail("Database connection not available. Please ensure the application is properly configured.");
                }

                WizardLlm.Logger.Information("Creating LLM service for tenant {TenantId}", tenantId);

                // Create LLM service using the same pattern as CoPilot
                var serviceResult = await LlmServiceHelper.CreateServiceAsync(connectionString, tenantId);
                // A new service is created for each call, keyed by tenant id. When creation fails,
                // the factory's own ErrorMessage is forwarded if there is one, otherwise a generic
                // initialization message is used.
                if (!serviceResult.Success || serviceResult.Service == null)
                {
                    WizardLlm.Logger.Warning("Failed to create LLM service: {Error}", serviceResult.ErrorMessage);
                    return LlmCallResult<T>.Fail(serviceResult.ErrorMessage ?? "Failed to initialize AI service.");
                }

                WizardLlm.Logger.Information("LLM service created: Mode={Mode}, Model={Model}",
                    serviceResult.Mode, serviceResult.ModelDisplayName);

                // Build the LLM request
                var request = new LLMRequest
                {
                    ModelId = serviceResult.DefaultModelId,
                    Messages = new List<LLMMessage>
                    {
                        new LLMMessage
                        {
                            // The system message carries the fixed instructions and JSON shape
                            // from one of the prompt constants, and the user message carries the
                            // data built by a Build method. The model id is the default reported
                            // by the service that was just created.
                            Role = LLMMessageRole.System,
                            Content = systemPrompt
                        },
                        new LLMMessage
                        {
                            Role = LLMMessageRole.User,
                            Content = userPrompt
                        }
                    },
                    Options = new LLMOptions
                    {
                        Temperature = 0.1f, // Low temperature for consistent responses
                        MaxTokens = 1000    // Enough for response + thinking tokens
                    }
                };

                WizardLlm.Logger.Information("Calling LLM for wizard suggestion");

                // Call LLM service
                var response = await serviceResult.Service.SendAsync(request, cancellationToken);

                // If the token is cancelled during SendAsync, the resulting
                // OperationCanceledException skips the rest of this block and lands in the
                // cancellation catch below.
                var rawResponse = response.Content;

                // A null or empty reply is rejected here with a retry hint. A reply made only of
                // whitespace still passes this test, then trims to an empty string in
                // ParseJsonResponse and fails there as a deserialization error.
                if (string.IsNullOrEmpty(rawResponse))
                {
                    WizardLlm.Logger.Warning("Empty response from LLM");
                    return LlmCallResult<T>.Fail("AI returned an empty response. Please try again.");
                }

                // The full reply is logged only at Debug level. ParseJsonResponse also logs a
                // shortened copy at Information level, so both appear when Debug is enabled.
                WizardLlm.Logger.Debug("LLM response: {Response}", rawResponse);

                // Parse JSON response
                var (result, error) = ParseJsonResponse<T>(rawResponse);

                // A null result has two causes. Either parsing threw, and error holds the
                // exception type and message, or the reply deserialized to null (for example the
                // bare text null), and error is null so the generic wording is used.
                if (result == null)
                {
                    var parseError = error ?? "Unknown parsing error";
                    // The parse detail is appended after a fixed prefix, giving text such as
                    // "Failed to parse AI response: JsonException: " followed by the parser's own
                    // message.
                    return LlmCallResult<T>.Fail($"Failed to parse AI response: {parseError}");
                }

                // Only a non-null parsed value reaches Ok. The later Result null checks in the
                // Suggest methods are extra guards on top of this.
                return LlmCallResult<T>.Ok(result);
            }
            catch (OperationCanceledException)
            {
                // This catch comes before the general one so that a cancelled request is logged at
                // Information level and reported with its own message instead of being logged as
                // an error.
                WizardLlm.Logger.Information("LLM call was cancelled");
                return LlmCallResult<T>.Fail("AI analysis was cancelled.");
            }
            catch (Exception ex)
            {
                WizardLlm.Logger.Error(ex, "Error calling LLM for wizard suggestion");
                // The exception's message is placed inside the returned text, so whatever a
                // provider, network or setup failure reports becomes part of the message the
                // caller receives.
                return LlmCallResult<T>.Fail($"AI analysis failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Parses JSON response from LLM, handling markdown code blocks if present.
        /// </summary>
        private static (T? Result, string? Error) ParseJsonResponse<T>(string response) where T : class
        {
            // Returns a tuple instead of throwing: on success Error is null, and on any exception
            // Result is null and Error holds the exception type name and message. Cleanup happens
            // in two steps, code-fence removal and then outer-object extraction. The order matters
            // because the second step only runs when the text still does not start with a brace or
            // bracket after the first.
            try
            {
                // Trimming first lets the StartsWith checks below see the first real character.
                // The logged copy is cut to 500 characters plus an ellipsis so long replies do not
                // flood the log.
                var json = response.Trim();

                // Log raw response for debugging
                WizardLlm.Logger.Information("Raw LLM response ({Length} chars): {Response}", json.Length, json.Length > 500 ? json.Substring(0, 500) + "..." : json);

                // Some models wrap JSON in markdown code blocks - extract if present
                if (json.Contains("```"))
                {
                    // Finds the first triple backtick, skips to the end of that line to drop a
                    // language tag such as json, then keeps everything up to the next triple
                    // backtick. Example: a reply of a fence line "```json", then
                    // {"preset":"Standard"}, then a closing fence keeps only the middle line,
                    // trimmed to {"preset":"Standard"}. Any prose before or after the fenced block
                    // is discarded.
                    var startIndex = json.IndexOf("```");
                    var endOfFirstLine = json.IndexOf('\n', startIndex);
                    // If no newline follows the opening fence, IndexOf returns -1, the test fails
                    // and the text is passed unchanged to the next step.
                    if (endOfFirstLine > startIndex)
                    {
                        var endIndex = json.IndexOf("```", endOfFirstLine);
                        // Without a closing fence, IndexOf returns -1 and the text stays as it
                        // was, so the brace search below gets the chance to pull the object out
                        // instead.
                        if (endIndex > endOfFirstLine)
                        {
                            json = json[(endOfFirstLine + 1)..endIndex].Trim();
                            WizardLlm.Logger.Information("Extracted JSON from markdown block: {Response}", json.Length > 200 ? json.Substring(0, 200) + "..." : json);
                        }
                    }
                }

                // Try to extract JSON object even if there's surrounding text
                if (!json.StartsWith("{") && !json.StartsWith("["))
                {
                    // Handles prose placed before the JSON. Only objects are searched for here, so
                    // an array preceded by text is not extracted, while text that already starts
                    // with an opening bracket skips this step entirely.
                    var objStart = json.IndexOf('{');
                    if (objStart >= 0)
                    {
                        // Find matching closing brace
                        int depth = 0;
                        // objEnd stays -1 when the braces never balance, for example in a reply
                        // cut off mid-object. In that case the text is left unchanged and
                        // deserialization reports the error.
                        int objEnd = -1;
                        // Tracks nesting depth from the first opening brace. The first character
                        // raises depth to one, so depth can only return to zero at a later closing
                        // brace, which ends the outermost object. Example: in Result:
                        // {"a":{"b":1}} done, depth goes 1, 2, 1, 0, and the slice runs from the
                        // first brace through the final one, dropping " done".
                        for (int i = objStart; i < json.Length; i++)
                        {
                            if (json[i] == '{') depth++;
                            else if (json[i] == '}') depth--;
                            if (depth == 0) { objEnd = i; break; }
                        }
                        if (objEnd > objStart)
                        {
                            // The length objEnd - objStart + 1 includes the closing brace itself.
                            // For the example above, objStart 8 and objEnd 20 give 13 characters.
                            json = json.Substring(objStart, objEnd - objStart + 1);
                            WizardLlm.Logger.Information("Extracted JSON object from response: {Response}", json.Length > 200 ? json.Substring(0, 200) + "..." : json);
                        }
                    }
                }

                // Camel-case naming with case-insensitive matching lets keys such as
                // suggestedActivities or fastThresholdDays bind to the matching properties of T
                // whatever their capitalization. Keys with no matching property are ignored by the
                // serializer's default settings. Malformed JSON throws, and the catch below turns
                // that into an error string.
                var parsed = JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions
                {
                    PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                    PropertyNameCaseInsensitive = true
                });

                // Also logged when the reply was the literal null and parsed is null. CallLlmAsync
                // then treats that case as a failure with the generic message.
                WizardLlm.Logger.Information("JSON parsing succeeded for type {Type}", typeof(T).Name);
                return (parsed, null);
            }
            catch (Exception ex)
            {
                WizardLlm.Logger.Error(ex, "Failed to parse LLM JSON response: {Response}", response);
                // The original untrimmed reply is logged in full with the exception so the failing
                // text can be inspected. The returned error combines the exception type name and
                // its message.
                return (null, $"{ex.GetType().Name}: {ex.Message}");
            }
        }

        /// <summary>
        /// Suggests which activities indicate case completion.
        /// </summary>
        public static async Task<CaseClosureSuggestionResult> SuggestCaseClosureActivitiesAsync(
            List<EndingActivityData> activities,
            int totalCaseCount,
            Guid tenantId,
            CancellationToken cancellationToken = default)
        {
            // An empty list is rejected before any service is built, so no request is sent. Unlike
            // the optional suggestions, this method reports the problem through a Fail result with
            // a message.
            if (activities.Count == 0)
            {
                WizardLlm.Logger.Warning("No activities provided for case completion suggestions");
                return CaseClosureSuggestionResult.Fail("No activities available to analyze.");
            }

            // totalCaseCount is only written into the prompt as context. Each listed percentage
            // comes from the activity's own Percentage value, not from this total.
            var userPrompt = BuildCaseClosureUserPrompt(activities, totalCaseCount);

            WizardLlm.Logger.Information("Requesting case completion suggestions for {Count} activities", activities.Count);

            // Call LLM service via CoPilot pattern
            var result = await CallLlmAsync<CaseClosureSuggestion>(
                tenantId, CaseClosureSystemPrompt, userPrompt, cancellationToken);

            // The message from CallLlmAsync is passed on unchanged, so configuration, cancellation
            // and parse failures each reach the wizard with their own wording.
            if (!result.Success)
            {
                WizardLlm.Logger.Warning("LLM call failed: {Error}", result.ErrorMessage);
                return CaseClosureSuggestionResult.Fail(result.ErrorMessage ?? "AI analysis failed.");
            }

            if (result.Result != null)
            {
                // A reply without a suggestedActivities list still counts as success. The log
                // shows zero and the suggestion is returned as parsed.
                WizardLlm.Logger.Information("LLM suggested {Count} completion activities", result.Result.SuggestedActivities?.Count ?? 0);
                return CaseClosureSuggestionResult.Ok(result.Result);
            }

            // Reached only if a successful call carried no result.
            return CaseClosureSuggestionResult.Fail("AI returned no suggestions.");
        }

        /// <summary>
        /// Builds the user prompt for case completion suggestions.
        /// </summary>
        private static string BuildCaseClosureUserPrompt(List<EndingActivityData> activities, int totalCaseCount)
        {
            // Activities are listed by CaseCount from highest to lowest without changing the
            // caller's list. Each line reads like "- Post Invoice: 120 cases (42.9%)", with the
            // percentage rounded to one decimal using the current culture's number format.
            var sb = new StringBuilder();
            sb.AppendLine("Analyze these activities and identify which indicate case COMPLETION milestones:");
            sb.AppendLine();
            sb.AppendLine("ACTIVITIES (with case counts showing how many cases contain this activity):");

            foreach (var activity in activities.OrderByDescending(a => a.CaseCount))
            {
                sb.AppendLine($"- {activity.Name}: {activity.CaseCount} cases ({activity.Percentage:F1}%)");
            }

            sb.AppendLine();
            sb.AppendLine($"Total cases: {totalCaseCount}");
            sb.AppendLine();
            sb.AppendLine("Identify which activities indicate that the case has reached a terminal state (completed, closed, posted, paid, rejected, cancelled, etc.).");
            sb.AppendLine("IMPORTANT: You MUST suggest at least one activity. The activityName in your response must match EXACTLY (case-sensitive) one of the names listed above.");

            return sb.ToString();
        }

        /// <summary>
        /// Suggests semantic colors for activities based on their names.
        /// </summary>
        public static async Task<ActivityColorsSuggestion?> SuggestActivityColorsAsync(
            List<string> activities,
            Guid tenantId,
            CancellationToken cancellationToken = default)
        {
            // An empty list or a failed call both return null rather than a result object, so
            // callers must treat null as no color suggestion and cannot read a reason from it.
            if (activities.Count == 0)
            {
                WizardLlm.Logger.Warning("No activities provided for color suggestions");
                return null;
            }

            // Names are listed in the order given, with no sorting or de-duplication, so a
            // repeated name appears twice in the prompt.
            var userPrompt = BuildActivityColorsUserPrompt(activities);

            WizardLlm.Logger.Information("Requesting color suggestions for {Count} activities", activities.Count);

            // Call LLM service via CoPilot pattern
            var result = await CallLlmAsync<ActivityColorsSuggestion>(
                tenantId, ActivityColorsSystemPrompt, userPrompt, cancellationToken);

            if (!result.Success)
            {
                WizardLlm.Logger.Warning("LLM call failed for activity colors: {Error}", result.ErrorMessage);
                // Don't return error - colors are optional, just log and continue
                return null;
            }

            if (result.Result != null)
            {
                WizardLlm.Logger.Information("LLM suggested colors for {Count} activities", result.Result.Assignments?.Count ?? 0);
            }

            // The parsed value is returned as it came back. Neither the hex codes nor the activity
            // names are compared against the input here.
            return result.Result;
        }

        /// <summary>
        /// Builds the user prompt for activity color suggestions.
        /// </summary>
        private static string BuildActivityColorsUserPrompt(List<string> activities)
        {
            var sb = new StringBuilder();
            sb.AppendLine("Assign semantic colors to these process activities:");
            sb.AppendLine();
            sb.AppendLine("ACTIVITIES:");

            foreach (var activity in activities)
            {
                sb.AppendLine($"- {activity}");
            }

            sb.AppendLine();
            sb.AppendLine("Assign a hex color code to each activity based on its semantic meaning.");
            sb.AppendLine("IMPORTANT: The activityName in your response must match EXACTLY (case-sensitive) one of the names listed above.");

            return sb.ToString();
        }

        /// <summary>
        /// Suggests relative costs and estimated times for activities.
        /// </summary>
        public static async Task<ActivityCostsSuggestion?> SuggestActivityCostsAsync(
            List<ActivityCostData> activities,
            Guid tenantId,
            CancellationToken cancellationToken = default)
        {
            // Same contract as the color suggestion: an empty list or a failed call yields null,
            // and the reason is only written to the log.
            if (activities.Count == 0)
            {
                WizardLlm.Logger.Warning("No activities provided for cost suggestions");
                return null;
            }

            var userPrompt = BuildActivityCostsUserPrompt(activities);

            WizardLlm.Logger.Information("Requesting cost suggestions for {Count} activities", activities.Count);

            // Call LLM service via CoPilot pattern
            var result = await CallLlmAsync<ActivityCostsSuggestion>(
                tenantId, ActivityCostsSystemPrompt, userPrompt, cancellationToken);

            if (!result.Success)
            {
                WizardLlm.Logger.Warning("LLM call failed for activity costs: {Error}", result.ErrorMessage);
                // Don't return error - costs are optional
                return null;
            }

            if (result.Result != null)
            {
                WizardLlm.Logger.Information("LLM suggested costs for {Count} activities", result.Result.Assignments?.Count ?? 0);
            }

            // Returned as parsed. No bounds are applied here to the times or values in the
            // assignments.
            return result.Result;
        }

        /// <summary>
        /// Builds the user prompt for activity cost suggestions.
        /// </summary>
        private static string BuildActivityCostsUserPrompt(List<ActivityCostData> activities)
        {
            var sb = new StringBuilder();
            sb.AppendLine("Estimate relative costs and time for these process activities:");
            sb.AppendLine();
            sb.AppendLine("ACTIVITIES:");

            // Ordered by Frequency from highest to lowest so high-volume activities come first.
            // Each activity takes two lines: the name, then an indented line such as "  Frequency:
            // 310 occurrences".
            foreach (var activity in activities.OrderByDescending(a => a.Frequency))
            {
                sb.AppendLine($"- {activity.Name}");
                sb.AppendLine($"  Frequency: {activity.Frequency} occurrences");
            }

            sb.AppendLine();
            sb.AppendLine("Provide cost (1-100 relative scale) and estimated time (minutes) for each activity.");
            sb.AppendLine("IMPORTANT: The activityName in your response must match EXACTLY (case-sensitive) one of the names listed above.");

            return sb.ToString();
        }

        /// <summary>
        /// Suggests the expected ordering for all activities.
        /// </summary>
        public static async Task<ExpectedOrderSuggestion?> SuggestExpectedOrderAsync(
            List<string> activities,
            List<CommonSequenceData> commonSequences,
            Guid tenantId,
            CancellationToken cancellationToken = default)
        {
            // Only the activity list must be non-empty. An empty commonSequences list is allowed
            // and simply leaves that section out of the prompt.
            if (activities.Count == 0)
            {
                WizardLlm.Logger.Warning("No activities provided for order suggestions");
                return null;
            }

            var userPrompt = BuildExpectedOrderUserPrompt(activities, commonSequences);

            WizardLlm.Logger.Information("Requesting expected order suggestion for {Count} activities", activities.Count);

            // Call LLM service via CoPilot pattern
            var result = await CallLlmAsync<ExpectedOrderSuggestion>(
                tenantId, ExpectedOrderSystemPrompt, userPrompt, cancellationToken);

            if (!result.Success)
            {
                WizardLlm.Logger.Warning("LLM call failed for expected order: {Error}", result.ErrorMessage);
                // Don't return error - order is optional
                return null;
            }

            if (result.Result != null)
            {
                WizardLlm.Logger.Information("LLM suggested order with {Count} activities", result.Result.OrderedActivities?.Count ?? 0);
            }

            // Returned as parsed. Nothing here checks that orderedActivities contains every input
            // activity, or only those activities.
            return result.Result;
        }

        /// <summary>
        /// Builds the user prompt for expected order suggestions.
        /// </summary>
        private static string BuildExpectedOrderUserPrompt(List<string> activities, List<CommonSequenceData> commonSequences)
        {
            var sb = new StringBuilder();
            sb.AppendLine("Determine the expected order for these process activities:");
            sb.AppendLine();
            sb.AppendLine("ACTIVITIES:");

            foreach (var activity in activities)
            {
                sb.AppendLine($"- {activity}");
            }

            // The sequence section is written only when sequences exist, and only the first ten
            // are used, in the order given. The heading says most frequent first, but nothing here
            // sorts them, so the caller's order decides what the model sees. Example: a sequence
            // A, B, C seen in 40 cases becomes "- A -> B -> C (40 cases)".
            if (commonSequences.Count > 0)
            {
                sb.AppendLine();
                sb.AppendLine("COMMON SEQUENCES OBSERVED IN DATA (most frequent first):");
                foreach (var seq in commonSequences.Take(10))
                {
                    sb.AppendLine($"- {string.Join(" -> ", seq.Activities)} ({seq.Frequency} cases)");
                }
            }

            sb.AppendLine();
            sb.AppendLine("Arrange ALL activities in the logical order they should occur in the ideal process flow.");
            sb.AppendLine("IMPORTANT: Include ALL activities from the list above in your response. The activity names must match EXACTLY (case-sensitive).");

            return sb.ToString();
        }

        /// <summary>
        /// Suggests performance configuration (thresholds and activity pairs).
        /// </summary>
        public static async Task<PerformanceSuggestion?> SuggestPerformanceConfigAsync(
            List<string> activities,
            PerformanceStatisticsData caseDurationStats,
            List<ActivityPairDurationData> activityPairDurations,
            Guid tenantId,
            CancellationToken cancellationToken = default)
        {
            // caseDurationStats is read without a null check when the prompt is built, so it must
            // be supplied. An empty activityPairDurations list is allowed and just leaves out the
            // transitions section.
            if (activities.Count == 0)
            {
                WizardLlm.Logger.Warning("No activities provided for performance suggestions");
                return null;
            }

            var userPrompt = BuildPerformanceUserPrompt(activities, caseDurationStats, activityPairDurations);

            WizardLlm.Logger.Information("Requesting performance suggestions");

            // Call LLM service via CoPilot pattern
            var result = await CallLlmAsync<PerformanceSuggestion>(
                tenantId, PerformanceSystemPrompt, userPrompt, cancellationToken);

            if (!result.Success)
            {
                WizardLlm.Logger.Warning("LLM call failed for performance config: {Error}", result.ErrorMessage);
                // Don't return error - performance config is optional
                return null;
            }

            if (result.Result != null)
            {
                // Both thresholds are logged in days, matching the fastThresholdDays and
                // slowThresholdDays fields in the JSON shape the system prompt requests.
                WizardLlm.Logger.Information("LLM suggested thresholds: Fast={Fast}d, Slow={Slow}d, Pairs={Count}",
                    result.Result.FastThresholdDays, result.Result.SlowThresholdDays, result.Result.ActivityPairs?.Count ?? 0);
            }

            return result.Result;
        }

        /// <summary>
        /// Builds the user prompt for performance suggestions.
        /// </summary>
        private static string BuildPerformanceUserPrompt(
            List<string> activities,
            PerformanceStatisticsData caseDurationStats,
            List<ActivityPairDurationData> activityPairDurations)
        {
            var sb = new StringBuilder();
            sb.AppendLine("Configure performance tracking for this process:");
            sb.AppendLine();

            // Add case duration statistics
            sb.AppendLine("CASE DURATION STATISTICS:");
            // Each statistic is a day count shown through FormatDuration, so a median of 0.5 is
            // written as 12.0 hours and a maximum of 30 as 30.0 days.
            sb.AppendLine($"- Minimum: {FormatDuration(caseDurationStats.MinDays)}");
            sb.AppendLine($"- 25th percentile (P25): {FormatDuration(caseDurationStats.P25Days)}");
            sb.AppendLine($"- Median (P50): {FormatDuration(caseDurationStats.MedianDays)}");
            sb.AppendLine($"- 75th percentile (P75): {FormatDuration(caseDurationStats.P75Days)}");
            sb.AppendLine($"- Maximum: {FormatDuration(caseDurationStats.MaxDays)}");
            sb.AppendLine();

            sb.AppendLine("ACTIVITIES:");
            foreach (var activity in activities)
            {
                sb.AppendLine($"- {activity}");
            }

            if (activityPairDurations.Count > 0)
            {
                sb.AppendLine();
                sb.AppendLine("COMMON ACTIVITY TRANSITIONS (with average duration):");
                // At most fifteen transitions are listed, in the caller's order. Example: a pair
                // with an average of 2.36 days seen 310 times becomes "- Review -> Approve: 2.4
                // days (310 occurrences)".
                foreach (var pair in activityPairDurations.Take(15))
                {
                    sb.AppendLine($"- {pair.FromActivity} -> {pair.ToActivity}: {FormatDuration(pair.AverageDurationDays)} ({pair.Frequency} occurrences)");
                }
            }

            sb.AppendLine();
            sb.AppendLine("Recommend:");
            sb.AppendLine("1. Fast and Slow thresholds (in days) for case duration categorization");
            sb.AppendLine("2. 2-4 key activity pairs to track duration between");
            sb.AppendLine("IMPORTANT: Activity names must match EXACTLY (case-sensitive) from the list above.");

            return sb.ToString();
        }

        /// <summary>
        /// Formats duration in human-readable form.
        /// </summary>
        private static string FormatDuration(double days)
        {
            // Chooses a unit by size: days at one day or more, hours with one decimal below one
            // day, and whole minutes below one hour. Examples: 3.26 gives 3.3 days, 0.25 gives 6.0
            // hours, and 0.02 gives 0.48 hours, which is 28.8 minutes and prints as 29 minutes.
            // Negative values fall through to the minutes branch, so -1 prints as -1440 minutes.
            if (days < 1)
            {
                var hours = days * 24;
                if (hours < 1)
                {
                    return $"{hours * 60:F0} minutes";
                }
                return $"{hours:F1} hours";
            }
            return $"{days:F1} days";
        }

        /// <summary>
        /// Suggests a working calendar preset based on timestamp patterns.
        /// </summary>
        public static async Task<WorkingCalendarSuggestion?> SuggestWorkingCalendarAsync(
            Dictionary<int, int> hourlyDistribution,
            Dictionary<DayOfWeek, int> dayOfWeekDistribution,
            DateTime minDate,
            DateTime maxDate,
            Guid tenantId,
            CancellationToken cancellationToken = default)
        {
            // There is no input check here. Empty dictionaries still produce a prompt with no
            // hourly lines and every weekday at 0 (0.0%), and a request is still sent.
            var userPrompt = BuildWorkingCalendarUserPrompt(hourlyDistribution, dayOfWeekDistribution, minDate, maxDate);

            WizardLlm.Logger.Information("Requesting working calendar suggestion");

            // Call LLM service via CoPilot pattern
            var result = await CallLlmAsync<WorkingCalendarSuggestion>(
                tenantId, WorkingCalendarSystemPrompt, userPrompt, cancellationToken);

            // A failure returns null, as with the other optional suggestions, and the reason is
            // only logged.
            if (!result.Success)
            {
                WizardLlm.Logger.Warning("LLM call failed for working calendar: {Error}", result.ErrorMessage);
                return null;
            }

            if (result.Result != null)
            {
                WizardLlm.Logger.Information("LLM suggested calendar preset: {Preset}", result.Result.Preset);
            }

            return result.Result;
        }

        /// <summary>
        /// Builds the user prompt for working calendar suggestions based on timestamp distributions.
        /// </summary>
        private static string BuildWorkingCalendarUserPrompt(
            Dictionary<int, int> hourlyDistribution,
            Dictionary<DayOfWeek, int> dayOfWeekDistribution,
            DateTime minDate,
            DateTime maxDate)
        {
            var sb = new StringBuilder();
            sb.AppendLine("Analyze these activity timestamp distributions to recommend a working calendar:");
            sb.AppendLine();

            // Only the date part of each bound is printed, so the time of day in minDate and
            // maxDate does not reach the model.
            sb.AppendLine($"Data range: {minDate:yyyy-MM-dd} to {maxDate:yyyy-MM-dd}");
            sb.AppendLine();

            // Calculate total for percentages
            var totalHourly = hourlyDistribution.Values.Sum();
            // The totals add every value in each dictionary, including hour keys outside 0 to 23
            // that the loop below never prints, so the printed hourly percentages can sum to less
            // than 100.
            var totalDaily = dayOfWeekDistribution.Values.Sum();

            sb.AppendLine("HOURLY DISTRIBUTION (hour: count, percentage):");
            // Walks hours 0 to 23 in order. Missing hours read as zero and zero-count hours are
            // left out, so only active hours appear. Example: 30 events at hour 9 out of 200
            // prints "  09:00 - 30 (15.0%)".
            for (int hour = 0; hour < 24; hour++)
            {
                var count = hourlyDistribution.GetValueOrDefault(hour, 0);
                // The zero-total guard avoids dividing by zero when every count is zero.
                var pct = totalHourly > 0 ? count * 100.0 / totalHourly : 0;
                if (count > 0)
                {
                    sb.AppendLine($"  {hour:D2}:00 - {count} ({pct:F1}%)");
                }
            }

            sb.AppendLine();
            sb.AppendLine("DAY OF WEEK DISTRIBUTION (day: count, percentage):");
            // Days are listed explicitly from Monday to Sunday because the DayOfWeek enum starts
            // at Sunday. Every day is printed, even with a zero count, so quiet weekends show up
            // in the prompt.
            foreach (var day in new[] { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday,
                                        DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday })
            {
                var count = dayOfWeekDistribution.GetValueOrDefault(day, 0);
                var pct = totalDaily > 0 ? count * 100.0 / totalDaily : 0;
                sb.AppendLine($"  {day}: {count} ({pct:F1}%)");
            }

            sb.AppendLine();
            sb.AppendLine("Based on these patterns, recommend the appropriate working calendar preset.");

            return sb.ToString();
        }

        // =====================================================================
        // Process Information Methods
        // =====================================================================

        /// <summary>
        /// Suggests process type, industry, name and description based on activities and attributes.
        /// </summary>
        public static async Task<ProcessInformationSuggestionResult> SuggestProcessInformationAsync(
            List<string> activities,
            List<string> attributes,
            Guid tenantId,
            CancellationToken cancellationToken = default)
        {
            // Only activities must be non-empty. An empty attribute list still yields a prompt,
            // with a heading and no entries under it.
            if (activities.Count == 0)
            {
                WizardLlm.Logger.Warning("No activities provided for process information suggestions");
                return ProcessInformationSuggestionResult.Fail("No activities available to analyze.");
            }

            var userPrompt = BuildProcessInformationUserPrompt(activities, attributes);

            WizardLlm.Logger.Information("Requesting process information suggestions for {ActivityCount} activities and {AttributeCount} attributes",
                activities.Count, attributes.Count);

            // Call LLM service via CoPilot pattern
            var result = await CallLlmAsync<ProcessInformationSuggestion>(
                tenantId, ProcessInformationSystemPrompt, userPrompt, cancellationToken);

            // The failure message is passed on unchanged, matching the case-closure method's Fail
            // contract.
            if (!result.Success)
            {
                WizardLlm.Logger.Warning("LLM call failed for process information: {Error}", result.ErrorMessage);
                return ProcessInformationSuggestionResult.Fail(result.ErrorMessage ?? "AI analysis failed.");
            }

            if (result.Result != null)
            {
                WizardLlm.Logger.Information("LLM suggested process type: {ProcessType} ({Code}), Industry: {Industry}",
                    result.Result.ProcessType, result.Result.ProcessTypeCode, result.Result.Industry);
                return ProcessInformationSuggestionResult.Ok(result.Result);
            }

            return ProcessInformationSuggestionResult.Fail("AI returned no suggestions.");
        }

        /// <summary>
        /// Builds the user prompt for process information suggestions.
        /// </summary>
        private static string BuildProcessInformationUserPrompt(List<string> activities, List<string> attributes)
        {
            var sb = new StringBuilder();
            sb.AppendLine("Analyze this process data and identify the process type and industry:");
            sb.AppendLine();

            sb.AppendLine("ACTIVITIES FOUND IN THE EVENT LOG:");
            // Caps the prompt at 50 activities and, below, 30 attributes, then adds a count of the
            // rest. Example: 73 activities list the first 50 followed by "... and 23 more
            // activities".
            foreach (var activity in activities.Take(50))
            {
                sb.AppendLine($"- {activity}");
            }
            if (activities.Count > 50)
            {
                sb.AppendLine($"... and {activities.Count - 50} more activities");
            }

            sb.AppendLine();
            sb.AppendLine("DATA ATTRIBUTES/COLUMNS:");
            foreach (var attr in attributes.Take(30))
            {
                sb.AppendLine($"- {attr}");
            }
            if (attributes.Count > 30)
            {
                sb.AppendLine($"... and {attributes.Count - 30} more attributes");
            }

            sb.AppendLine();
            sb.AppendLine("Based on these activities and attributes, identify:");
            sb.AppendLine("1. The process type (e.g., Purchase-to-Pay, Order-to-Cash, etc.)");
            sb.AppendLine("2. The industry this process likely serves");
            sb.AppendLine("3. A suggested display name for this process");
            sb.AppendLine("4. A brief description of the process");

            return sb.ToString();
        }

        /// <summary>
        /// System prompt for LLM.
        /// Focused on identifying milestone activities that indicate case completion.
        /// </summary>
        private const string CaseClosureSystemPrompt = @"You are a process mining expert analyzing business process data.

In process mining, ""case completion"" identifies when a case reaches a TERMINAL state using the MILESTONE approach.
A case is considered complete if ANY of the selected activities appears ANYWHERE in the case (not just at the end).

CRITICAL RULES:
1. You MUST suggest at least one completion activity unless the data is truly meaningless random strings
2. Look for activities that indicate:
   - SUCCESSFUL completion: Posted, Completed, Closed, Finished, Approved, Paid, Delivered, Shipped, Done, Resolved, Invoice, Payment, Final, Receipt, Settled
   - UNSUCCESSFUL completion: Rejected, Cancelled, Denied, Withdrawn, Failed, Terminated, Declined, Abandoned
3. Consider the process context:
   - Purchase-to-Pay (P2P): ""Post Invoice"", ""Payment"", ""Goods Receipt"", ""Invoice"" often indicate completion
   - Order-to-Cash (O2C): ""Delivery"", ""Invoice Sent"", ""Payment Received""
   - Service processes: ""Resolved"", ""Closed"", ""Completed""
4. When in doubt, include the activity with lower confidence rather than excluding it
5. If multiple activities could indicate completion, include all of them

The user will provide activities with case counts. Identify which ones indicate case COMPLETION milestones.

Respond with JSON only (no markdown code blocks):
{
  ""suggestedActivities"": [
    { ""activityName"": ""ExactNameFromList"", ""confidence"": 85, ""reason"": ""Brief explanation"" }
  ],
  ""reasoning"": ""Overall explanation of your analysis...""
}";

        /// <summary>
        /// System prompt for activity color suggestions.
        /// </summary>
        private const string ActivityColorsSystemPrompt = @"You are a process mining expert assigning semantic colors to process activities.

Assign colors based on the activity's meaning and purpose:

Color guidelines:
- GREEN shades (#10B981, #059669, #22C55E): Success, completion, approval, positive outcomes
  Examples: Complete, Approve, Accept, Done, Success, Paid, Delivered

- RED shades (#EF4444, #DC2626, #F87171): Failure, rejection, errors, negative outcomes
  Examples: Reject, Fail, Cancel, Error, Denied, Terminated, Abandoned

- BLUE shades (#3B82F6, #2563EB, #60A5FA): Review, processing, standard workflow
  Examples: Review, Process, Verify, Check, Analyze, Evaluate

- ORANGE/AMBER shades (#F59E0B, #D97706, #FBBF24): Warnings, pending, waiting states
  Examples: Wait, Pending, Hold, Queue, Escalate

- PURPLE shades (#8B5CF6, #7C3AED, #A78BFA): Decision points, branching
  Examples: Decide, Route, Assign, Distribute, Split

- GRAY shades (#6B7280, #4B5563, #9CA3AF): Administrative, neutral, system activities
  Examples: Log, Record, Archive, Update, Notify

IMPORTANT:
- Use distinct colors within each category to differentiate activities
- Avoid using the same exact color for multiple activities
- Prefer saturated, visible colors over very light or very dark shades

Respond with JSON only (no markdown code blocks):
{
  ""assignments"": [
    { ""activityName"": ""ExactNameFromList"", ""color"": ""#3B82F6"" }
  ],
  ""reasoning"": ""Brief explanation of your color choices...""
}";

        /// <summary>
        /// System prompt for activity cost suggestions.
        /// </summary>
        private const string ActivityCostsSystemPrompt = @"You are a process mining expert analyzing business process activities.

For each activity, return TWO things:
  1. estimatedTimeMinutes - HANDS-ON PROCESSING TIME (work effort to perform
     the activity once), NOT elapsed/cycle time.
  2. roleTier            - the type of worker who performs this activity.

Activity cost is computed downstream as (estimatedTimeMinutes / 60) * tier rate.
Pick the tier that best matches the activity name; the rates are shown only
so you understand the calibration:

  Automated   - system/script step, no human touch (e.g., 'Send email',
                'Update record', 'Generate document')
                rate: $5/hr
  Clerical    - routine manual work, data entry, simple validation, intake
                (e.g., 'Create Customer Profile', 'Receive Application')
                rate: $35/hr
  Specialist  - analyst, underwriter, customer service rep, reviewer
                (e.g., 'Conduct Risk Assessment', 'Verify Documents')
                rate: $85/hr
  Expert      - senior decisioner, compliance officer, exception handler
                (e.g., 'Approve Application', 'Escalate', 'Manual Override')
                rate: $175/hr

Time guidelines (hands-on processing time, NOT cycle time):
- Automated/system step:       1-5 minutes
- Routine manual step:         5-30 minutes
- Review / approval / call:    15-60 minutes
- Complex analysis / drafting: 30-120 minutes
- Heavy specialist work:       120-240 minutes

Hard cap: never exceed 480 minutes (one work shift). A full calendar day
(1440 min) is always wrong - that is cycle time, not processing time.

roleTier MUST be one of exactly: ""Automated"", ""Clerical"", ""Specialist"", ""Expert""
(case-sensitive, no other values accepted).

Respond with JSON only (no markdown code blocks):
{
  ""assignments"": [
    { ""activityName"": ""ExactNameFromList"", ""roleTier"": ""Specialist"", ""estimatedTimeMinutes"": 30 }
  ],
  ""reasoning"": ""Overall explanation of your tier and time choices...""
}";

        /// <summary>
        /// System prompt for expected order suggestions.
        /// </summary>
        private const string ExpectedOrderSystemPrompt = @"You are a process mining expert determining the expected order of activities in a business process.

Your task is to arrange activities in the logical order they should occur based on:
1. Activity names and their semantic meaning
2. Common process patterns observed in the data
3. Business logic (e.g., Create before Review, Review before Approve, Approve before Close)

Guidelines:
- Starting activities (Create, Submit, Receive, Open, Start) should come first
- Processing activities (Process, Review, Verify, Check) should come in the middle
- Decision activities (Approve, Reject, Decide) should follow processing
- Completion activities (Complete, Close, Done, Finish, Archive) should come last
- Error/Exception activities (Error, Fail, Retry) can be placed near related activities

Consider common patterns:
- Create -> Review -> Approve -> Complete
- Submit -> Validate -> Process -> Confirm -> Close
- Receive -> Assign -> Work -> Review -> Approve -> Archive

Respond with JSON only (no markdown code blocks):
{
  ""orderedActivities"": [""First Activity"", ""Second Activity"", ""Third Activity""],
  ""reasoning"": ""Explanation of the logical ordering...""
}";

        /// <summary>
        /// System prompt for performance configuration suggestions.
        /// </summary>
        private const string PerformanceSystemPrompt = @"You are a process mining expert configuring performance tracking for a business process.

Your task is to:
1. Recommend Fast/Slow thresholds for case duration categorization
2. Identify key activity pairs whose duration should be tracked

Guidelines for thresholds:
- Use the provided percentile statistics as guidance
- Fast threshold: typically around P25 (25th percentile) - cases faster than this are ""fast""
- Slow threshold: typically around P75 (75th percentile) - cases slower than this are ""slow""
- Cases between Fast and Slow are ""normal""
- Round to sensible values (whole days or hours)

Guidelines for activity pairs:
- Focus on transitions that represent key process stages
- Look for bottleneck indicators (where delays commonly occur)
- Common patterns:
  - Start to first processing: submission to assignment
  - Key handoffs: one team to another
  - Decision points: review to approval
  - Critical path: longest typical transitions
- Select 2-4 most important pairs
- For each pair, suggest a concise, descriptive attribute name (PascalCase, no spaces) that describes the duration being measured

Respond with JSON only (no markdown code blocks):
{
  ""fastThresholdDays"": 1,
  ""slowThresholdDays"": 7,
  ""activityPairs"": [
    { ""from"": ""Start Activity"", ""to"": ""End Activity"", ""attributeName"": ""StartToEndDuration"" }
  ],
  ""reasoning"": ""Explanation of threshold and pair selection...""
}";

        /// <summary>
        /// System prompt for working calendar suggestions.
        /// </summary>
        private const string WorkingCalendarSystemPrompt = @"You are a process mining expert analyzing activity timestamp patterns to determine the organization's working calendar.

Analyze the hourly and daily distributions to determine:
1. Whether this is a standard business operation or 24/7 operation
2. If business hours, what schedule best fits the data

Calendar presets:
- ""Standard"": Monday-Friday, 9:00-17:00 (typical office hours)
- ""Extended"": Monday-Friday, 8:00-18:00 (extended office hours)
- ""TwentyFourSeven"": All days, all hours (24/7 operations)
- ""Custom"": Custom schedule (only if none of the above fit)

Decision guidelines:
- If significant activity (>10%) on weekends: suggests 24/7 or weekend shifts
- If significant activity (>10%) outside 8am-6pm: suggests 24/7 or extended hours
- If activity concentrated in business hours: Standard or Extended
- Look for patterns like call centers (might be 24/7) vs office work (business hours)

Respond with JSON only (no markdown code blocks):
{
  ""preset"": ""Standard"",
  ""reasoning"": ""Explanation based on the timestamp patterns...""
}";

        /// <summary>
        /// System prompt for process information suggestions.
        /// </summary>
        private const string ProcessInformationSystemPrompt = @"You are a process mining expert analyzing business process data to identify the process type and industry.

Based on the activity names and data attributes provided, determine:
1. PROCESS TYPE - What kind of business process is this?
   - Purchase-to-Pay (P2P): activities like Create PO, Goods Receipt, Invoice, Payment, Vendor
   - Order-to-Cash (O2C): activities like Create Order, Delivery, Invoice, Collection, Customer
   - Record-to-Report (R2R): activities like Journal Entry, Reconciliation, Close Period, Post
   - Hire-to-Retire (H2R): activities like Onboard, Assign, Review, Terminate, Employee
   - Service/Support: activities like Create Ticket, Assign, Resolve, Close, Incident
   - Claims Processing: activities like Submit Claim, Review, Approve, Deny, Pay
   - Loan/Credit: activities like Application, Review, Approve, Disburse, Payment
   - Custom/Unknown: if no clear pattern matches

2. INDUSTRY - What industry does this process serve?
   - Manufacturing, Retail, Financial Services, Healthcare, Technology, Insurance, etc.

3. Suggest a display name and description based on the data patterns.

ACTIVITIES FOUND:
{activities}

DATA ATTRIBUTES:
{attributes}

Respond with JSON only (no markdown code blocks):
{
  ""processType"": ""Purchase-to-Pay"",
  ""processTypeCode"": ""P2P"",
  ""industry"": ""Manufacturing"",
  ""suggestedDisplayName"": ""Purchase to Pay Process"",
  ""suggestedDescription"": ""End-to-end procurement process from purchase requisition to vendor payment, including goods receipt and invoice verification."",
  ""reasoning"": ""The presence of activities like Create PO, Goods Receipt, Invoice suggests this is a procurement process...""
}";

        /// <summary>
        /// Serilog logger tagged with this class as its source context. Every method in this class
        /// logs through it, and as a static readonly field it is set before it is first read.
        /// </summary>
        private static readonly ILogger Logger = Log.ForContext(typeof(WizardLlm));
    }
}
