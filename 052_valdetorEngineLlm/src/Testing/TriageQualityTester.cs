/*
 * Measures how well a model routes user requests to one of five agent tools. RunTriageTestsAsync
 * sends each fixed test case as a system-plus-user request with those tools attached and a tool
 * call required, reads the first tool name returned, and passes the case when that name is among
 * the expected ones. A failing request is recorded for its case instead of ending the run. At the
 * end the pass rate decides whether tool calling counts as supported, and the pass rate together
 * with average time picks a tier. Progress lines go to an optional callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using valdetor.Engine.Llm.Models;

namespace valdetor.Engine.Llm.Testing
{
    /// <summary>
    /// ExpectedTools lists every name accepted as correct; its first entry is printed on a wrong
    /// answer, and every shown case has at least one.
    /// </summary>
    public record TriageTestCase(string UserMessage, string[] ExpectedTools, string Difficulty);

    public class TriageTestCaseResult
    {
        public TriageTestCase TestCase { get; set; }
        /// <summary>
        /// Null when the model made no tool call or the request threw.
        /// </summary>
        public string CalledTool { get; set; }
        public bool Passed { get; set; }
        /// <summary>
        /// Wall-clock time around the request, including time spent before a failure.
        /// </summary>
        public TimeSpan ResponseTime { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class TriageTestResult
    {
        public List<TriageTestCaseResult> TestCaseResults { get; set; } = new();
        /// <summary>
        /// Whole percent of passing cases, truncated rather than rounded.
        /// </summary>
        public int AccuracyPercent { get; set; }
        public double AverageResponseTimeSeconds { get; set; }
        public bool SupportsToolCalling { get; set; }
        public string RecommendedTier { get; set; }
    }

    public class TriageQualityTester
    {
        private readonly ILLMService _llmService;

        public TriageQualityTester(ILLMService llmService)
        {
            // A null service is rejected here, so later calls use _llmService without checks.
            _llmService = llmService ?? throw new ArgumentNullException(nameof(llmService));
        }

        /// <summary>
        /// Runs the cases in order, one request at a time. Cancellation is checked before each case
        /// and throws out of the method with no partial result; a cancellation raised inside
        /// SendAsync is first recorded as that case's error, and the next check then ends the run.
        /// </summary>
        public async Task<TriageTestResult> RunTriageTestsAsync(
            string modelId,
            Action<string> progressCallback = null,
            CancellationToken cancellationToken = default)
        {
            var results = new List<TriageTestCaseResult>();
            // Sum of per-case elapsed times, divided later for the average.
            var totalTime = TimeSpan.Zero;

            progressCallback?.Invoke("Starting triage quality tests...");
            progressCallback?.Invoke($"Running {TestCases.Count} test scenarios");
            progressCallback?.Invoke("---");

            foreach (var testCase in TestCases)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var start = DateTime.UtcNow;
                string calledTool = null;
                string errorMessage = null;

                try
                {
                    var request = new LLMRequest
                    {
                        ModelId = modelId,
                        Messages = new List<LLMMessage>
                        {
                            new()
                            {
                                // The prompt asks for exactly one tool, while ToolChoice
                                // "required" asks the model to call a tool rather than answer in
                                // text.
                                Role = LLMMessageRole.System,
                                Content = "You are a routing assistant. Based on the user's request, call the appropriate agent tool. Only call one tool that best matches the user's primary intent."
                            },
                            new()
                            {
                                Role = LLMMessageRole.User,
                                Content = testCase.UserMessage
                            }
                        },
                        Options = new LLMOptions
                        {
                            Tools = TriageTools,
                            ToolChoice = "required"
                        }
                    };

                    var response = await _llmService.SendAsync(request, cancellationToken);

                    // Only the first tool call counts; a missing list, call or function yields a
                    // null name.
                    calledTool = response.ToolCalls?.FirstOrDefault()?.Function?.Name;
                }
                catch (Exception ex)
                {
                    // Catching every exception keeps the loop going, so one bad request fails only
                    // its own case.
                    errorMessage = ex.Message;
                }

                var elapsed = DateTime.UtcNow - start;
                totalTime += elapsed;

                // Array Contains compares names with ordinal, case-sensitive equality, so
                // "Filter_Agent" would not match "filter_agent".
                var passed = !string.IsNullOrEmpty(calledTool) &&
                             testCase.ExpectedTools.Contains(calledTool);

                results.Add(new TriageTestCaseResult
                {
                    TestCase = testCase,
                    CalledTool = calledTool,
                    Passed = passed,
                    ResponseTime = elapsed,
                    ErrorMessage = errorMessage
                });

                // For example, "[x] Export to Excel -> none (expected: export_agent)", or an ERROR
                // suffix instead of the hint when the request threw.
                var prefix = passed ? "[+]" : "[x]";
                var msg = $"{prefix} {testCase.UserMessage} -> {calledTool ?? "none"}";
                if (!passed && string.IsNullOrEmpty(errorMessage))
                {
                    msg += $" (expected: {testCase.ExpectedTools[0]})";
                }
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    msg += $" ERROR: {errorMessage}";
                }

                progressCallback?.Invoke(msg);
            }

            var passedCount = results.Count(r => r.Passed);
            // With 10 cases, 7 passing gives 70; 2 of 3 would give 66, not 67. Both values are 0
            // when there are no results.
            var accuracyPercent = results.Count > 0 ? (int)(passedCount * 100.0 / results.Count) : 0;
            var avgSeconds = results.Count > 0 ? totalTime.TotalSeconds / results.Count : 0;

            progressCallback?.Invoke("---");
            progressCallback?.Invoke($"Triage accuracy: {accuracyPercent}% ({passedCount}/{results.Count} passed)");
            progressCallback?.Invoke($"Average response time: {avgSeconds:F2}s");

            // Determine if tool calling is supported (need at least 80% accuracy)
            var supportsToolCalling = accuracyPercent >= 80;

            // Recommend a tier based on accuracy and speed
            var recommendedTier = ClassifyTier(accuracyPercent, avgSeconds);

            progressCallback?.Invoke($"Tool calling: {(supportsToolCalling ? "ENABLED" : "DISABLED")}");
            // The tier line is omitted only for 80–89% accuracy with an average of 2 seconds or
            // more.
            if (recommendedTier != null)
            {
                progressCallback?.Invoke($"Recommended tier: {recommendedTier}");
            }
            if (!supportsToolCalling)
            {
                progressCallback?.Invoke("WARNING: Tool calling disabled - accuracy below 80% threshold");
            }

            return new TriageTestResult
            {
                TestCaseResults = results,
                AccuracyPercent = accuracyPercent,
                AverageResponseTimeSeconds = avgSeconds,
                SupportsToolCalling = supportsToolCalling,
                RecommendedTier = recommendedTier
            };
        }

        /// <summary>
        /// Checked in order: under 80 gives "Disabled", 90 or more gives "Agent" whatever the
        /// speed, and 80–89 gives "Small" only under 2 seconds. For example, 85% at 1.5 s gives
        /// "Small", 85% at 2.0 s gives null, and 95% at 10 s gives "Agent". The 80 cut-off matches
        /// supportsToolCalling, so "Disabled" always comes with tool calling off.
        /// </summary>
        private static string ClassifyTier(int accuracy, double avgSeconds)
        {
            if (accuracy < 80)
            {
                return "Disabled";
            }

            if (accuracy >= 90)
            {
                return "Agent";
            }

            if (avgSeconds < 2.0)
            {
                return "Small";
            }

            // 80-89% accuracy with slow response - no recommendation
            return null;
        }

        /// <summary>
        /// The same five tools go into every request; their names are the ones ExpectedTools must
        /// match.
        /// </summary>
        private static readonly List<LLMTool> TriageTools = new()
        {
            CreateAgentTool("filter_agent", "Apply filters to data. Use for filtering, querying, or narrowing down datasets."),
            CreateAgentTool("calculator_agent", "Perform calculations, aggregations, counts, averages, sums, and statistical operations on data."),
            CreateAgentTool("visualization_agent", "Create charts, graphs, visualizations, and visual representations of data."),
            CreateAgentTool("question_agent", "Answer questions about data, explain patterns, provide insights, and respond to inquiries."),
            CreateAgentTool("export_agent", "Export data to files like Excel, CSV, PDF, or other formats.")
        };

        /// <summary>
        /// Builds a function tool whose parameters are a JSON Schema object with one required
        /// string property, request; the test reads only the called function's name, never its
        /// arguments.
        /// </summary>
        private static LLMTool CreateAgentTool(string name, string description)
        {
            return new LLMTool
            {
                Type = "function",
                Function = new LLMFunction
                {
                    Name = name,
                    Description = description,
                    Parameters = new Dictionary<string, object>
                    {
                        ["type"] = "object",
                        ["properties"] = new Dictionary<string, object>
                        {
                            ["request"] = new Dictionary<string, object>
                            {
                                ["type"] = "string",
                                ["description"] = "The user's request to be handled by this agent"
                            }
                        },
                        ["required"] = new[] { "request" }
                    }
                }
            };
        }

        /// <summary>
        /// Ten cases: five easy, two medium and three hard. A case listing two tools accepts
        /// either, so answering "What's the average?" with question_agent still passes.
        /// </summary>
        private static readonly List<TriageTestCase> TestCases = new()
        {
            // Easy tests - clear, single-tool requests
            new("Filter by region North America",
                new[] { "filter_agent" }, "Easy"),

            new("Calculate average processing time",
                new[] { "calculator_agent" }, "Easy"),

            new("Show as bar chart",
                new[] { "visualization_agent" }, "Easy"),

            new("Why are cases slow?",
                new[] { "question_agent" }, "Easy"),

            new("Export to Excel",
                new[] { "export_agent" }, "Easy"),

            // Medium tests - slightly ambiguous
            new("Add a filter for high-value items",
                new[] { "filter_agent" }, "Medium"),

            new("Show me a count filtered by status",
                new[] { "calculator_agent", "filter_agent" }, "Medium"),

            // Hard tests - multi-intent
            new("Visualize the filtered summary",
                new[] { "visualization_agent", "calculator_agent" }, "Hard"),

            new("I want to filter and then calculate",
                new[] { "filter_agent", "calculator_agent" }, "Hard"),

            new("What's the average?",
                new[] { "calculator_agent", "question_agent" }, "Hard")
        };
    }
}
