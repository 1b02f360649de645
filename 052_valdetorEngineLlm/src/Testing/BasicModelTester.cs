/*
 * Runs a configurable set of live requests against one configured language model and gathers the
 * outcomes into a report. TestModelAsync looks the model up through the injected service, then
 * runs each enabled probe in a fixed order. Each probe builds its own request, sends it, and turns
 * the reply or exception into a TestResult. Progress is reported before and after each probe
 * through the options callback. Once the probes finish, failed results are mapped to configuration
 * advice, and the results are layered over per-model defaults to form a capability set, while
 * RunSingleTestAsync and DetectCapabilitiesAsync reuse the same probes for one test or a quick
 * subset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using valdetor.Engine.Llm.Models;

namespace valdetor.Engine.Llm.Testing
{
	/// <summary>
	/// Basic model tester that validates common LLM capabilities
	/// </summary>
	public class BasicModelTester : IModelTester
	{
		/// <summary>
		/// Service used both to look up models and to send every probe request. Probes are awaited
		/// one after another, so the service never handles two probe requests from the same run at
		/// once.
		/// </summary>
		private readonly ILLMService _llmService;

		/// <summary>
		/// Rejects a null service at construction, so no test method needs its own null check.
		/// </summary>
		public BasicModelTester (ILLMService llmService)
		{
			_llmService = llmService ?? throw new ArgumentNullException(nameof(llmService));
		}

		/// <summary>
		/// Returns a report instead of throwing for an unknown model or a failure inside the suite.
		/// A probe lets cancellation from the caller's token escape, and the outer handler below
		/// then turns it into a warning on a partial report.
		/// </summary>
		public async Task<BasicModelTestReport> TestModelAsync(
			string modelId,
			BasicTestOptions options = null,
			CancellationToken cancellationToken = default)
		{
			// A null options object means every flag and value take BasicTestOptions' own
			// defaults.
			if (options == null)
				options = new BasicTestOptions();

			// An unknown id short-circuits the run: no request is sent, and the report lists every
			// configured model as 'id (display name)' so the caller can see valid choices.
			var model = _llmService.GetModel(modelId);
			if (model == null)
			{
				var availableModels = _llmService.GetAllModels()
					.Select(m => m.ModelId + " (" + m.DisplayName + ")")
					.ToList();

				return new BasicModelTestReport
				{
					Success = false,
					ErrorMessage = $"Model '{modelId}' not found in configuration",
					AvailableModels = availableModels,
					ModelId = modelId,
					TestStartTime = DateTime.UtcNow,
					TestEndTime = DateTime.UtcNow
				};
			}

			// From here on the report is filled step by step; if an exception escapes, the results
			// already added stay in it.
			var report = new BasicModelTestReport
			{
				ModelId = modelId,
				ModelDisplayName = model.DisplayName,
				ProviderId = model.ProviderId,
				TestStartTime = DateTime.UtcNow
			};

			try
			{
				// Count enabled tests
				var totalTests = 0;
				// The total is computed before any probe runs so callbacks can show 'n of total'.
				// For example, with all nine flags on the total is 10, because the system-message
				// flag runs two probes.
				if (options.TestBasicConnectivity) totalTests++;
				if (options.TestTemperature) totalTests++;
				if (options.TestSystemMessages) totalTests+=2; // Small + Large
				if (options.TestLargeContext) totalTests++;
				if (options.TestTopP) totalTests++;
				if (options.TestMaxOutputTokens) totalTests++;
				if (options.TestJSONMode) totalTests++;
				if (options.TestToolCalling) totalTests++;
				if (options.TestVision) totalTests++;

				// The counter is incremented before each probe's Starting callback, so the
				// Starting callback and the result callback of one probe carry the same index.
				var currentTest = 0;

				// Test 1: Basic Connectivity
				if (options.TestBasicConnectivity)
				{
					currentTest++;
					// The callback is optional and skipped when null. After each probe it is
					// called again, with the probe's TestStatus name in place of 'Starting'.
					options.OnProgress?.Invoke("Basic Connectivity", "Starting", currentTest, totalTests);

					var basicTest = await TestBasicConnectivity(modelId, cancellationToken);
					report.TestResults.Add(basicTest);

					options.OnProgress?.Invoke("Basic Connectivity", basicTest.Status.ToString(), currentTest, totalTests);
				}

				// Test 2: Temperature Support
				if (options.TestTemperature)
				{
					currentTest++;
					options.OnProgress?.Invoke("Temperature Support", "Starting", currentTest, totalTests);

					var tempTest = await TestTemperatureSupport(modelId, options.TestTemperatureValue, cancellationToken);
					report.TestResults.Add(tempTest);

					options.OnProgress?.Invoke("Temperature Support", tempTest.Status.ToString(), currentTest, totalTests);
				}

				// Test 3: System Messages (Small)
				if (options.TestSystemMessages)
				{
					currentTest++;
					options.OnProgress?.Invoke("System Messages (Small)", "Starting", currentTest, totalTests);

					var sysTestSmall = await TestSystemMessagesSmall(modelId, cancellationToken);
					report.TestResults.Add(sysTestSmall);

					options.OnProgress?.Invoke("System Messages (Small)", sysTestSmall.Status.ToString(), currentTest, totalTests);

					// Test 4: System Messages (Large) - to test actual context sizes
					currentTest++;
					// The large variant always follows the small one under the same flag, and each
					// advances the counter on its own, matching the extra count added when the
					// total was computed.
					options.OnProgress?.Invoke("System Messages (Large)", "Starting", currentTest, totalTests);

					var sysTestLarge = await TestSystemMessagesLarge(modelId, cancellationToken);
					report.TestResults.Add(sysTestLarge);

					options.OnProgress?.Invoke("System Messages (Large)", sysTestLarge.Status.ToString(), currentTest, totalTests);
				}

				// Test 5: Large Context
				if (options.TestLargeContext)
				{
					currentTest++;
					// The label includes the configured size, and the same size is passed to the
					// generator, so the progress text shows the size actually being tried.
					options.OnProgress?.Invoke($"Large Context ({options.LargeContextSize} chars)", "Starting", currentTest, totalTests);

					var contextTest = await TestLargeContext(modelId, options.LargeContextSize, cancellationToken);
					report.TestResults.Add(contextTest);

					options.OnProgress?.Invoke($"Large Context ({options.LargeContextSize} chars)", contextTest.Status.ToString(), currentTest, totalTests);
				}

				// Test 6: Top-P Support
				if (options.TestTopP)
				{
					currentTest++;
					options.OnProgress?.Invoke("Top-P Support", "Starting", currentTest, totalTests);

					var topPTest = await TestTopPSupport(modelId, cancellationToken);
					report.TestResults.Add(topPTest);

					options.OnProgress?.Invoke("Top-P Support", topPTest.Status.ToString(), currentTest, totalTests);
				}

				// Test 7: Max Output Tokens
				if (options.TestMaxOutputTokens)
				{
					currentTest++;
					options.OnProgress?.Invoke("Max Output Tokens", "Starting", currentTest, totalTests);

					// Uses the configured token cap from options; RunSingleTestAsync has no name
					// that reaches this probe.
					var maxTokensTest = await TestMaxOutputTokens(modelId, options.TestMaxTokensValue, cancellationToken);
					report.TestResults.Add(maxTokensTest);

					options.OnProgress?.Invoke("Max Output Tokens", maxTokensTest.Status.ToString(), currentTest, totalTests);
				}

				// Test 8: JSON Mode
				if (options.TestJSONMode)
				{
					currentTest++;
					options.OnProgress?.Invoke("JSON Mode", "Starting", currentTest, totalTests);

					var jsonTest = await TestJSONMode(modelId, cancellationToken);
					report.TestResults.Add(jsonTest);

					options.OnProgress?.Invoke("JSON Mode", jsonTest.Status.ToString(), currentTest, totalTests);
				}

				// Test 9: Tool Calling
				if (options.TestToolCalling)
				{
					currentTest++;
					options.OnProgress?.Invoke("Tool/Function Calling", "Starting", currentTest, totalTests);

					var toolsTest = await TestToolCalling(modelId, cancellationToken);
					report.TestResults.Add(toolsTest);

					options.OnProgress?.Invoke("Tool/Function Calling", toolsTest.Status.ToString(), currentTest, totalTests);
				}

				// Test 10: Vision
				if (options.TestVision)
				{
					currentTest++;
					options.OnProgress?.Invoke("Vision Support", "Starting", currentTest, totalTests);

					var visionTest = await TestVision(modelId, cancellationToken);
					report.TestResults.Add(visionTest);

					options.OnProgress?.Invoke("Vision Support", visionTest.Status.ToString(), currentTest, totalTests);
				}

				// The end time is stamped before the post-processing below, so the recorded
				// duration covers only the probes. Recommendations and capabilities both read
				// TestResults, and the capability step also reads the model configuration.
				report.TestEndTime = DateTime.UtcNow;

				// Generate recommendations based on failed tests
				GenerateRecommendations(report);

				// Detect capabilities from test results
				DetectCapabilitiesFromResults(report);
			}
			catch (Exception ex)
			{
				// Any exception reaching here ends the run, including cancellation from the
				// caller's token that the probes let through. The remaining probes,
				// recommendations and capability detection are skipped, and the report returns
				// with its partial results and this warning.
				report.Warnings.Add($"Test suite failed: {ex.Message}");
				report.TestEndTime = DateTime.UtcNow;
			}

			return report;
		}

		/// <summary>
		/// Sends a single user message. Any reply at all counts as a pass; the text is stored but
		/// never compared with the requested word.
		/// </summary>
		private async Task<TestResult> TestBasicConnectivity(string modelId, CancellationToken ct)
		{
			var result = new TestResult
			{
				TestName = "Basic Connectivity",
				Description = "Test basic API connectivity with simple message",
				StartTime = DateTime.UtcNow
			};

			try
			{
				var request = new LLMRequest
				{
					ModelId = modelId,
					Messages = new List<LLMMessage>
					{
						new LLMMessage
						{
							Role = LLMMessageRole.User,
							Content = "Reply with just the word OK"
						}
					}
				};

				var response = await _llmService.SendAsync(request, ct);

				result.Status = TestStatus.Passed;
				result.Response = response.Content;
				result.InputTokens = response.Usage.InputTokens;
				result.OutputTokens = response.Usage.OutputTokens;
				result.TotalTokens = response.Usage.TotalTokens;
			}
			catch (Exception ex) when (!(ex is OperationCanceledException) || !ct.IsCancellationRequested)
			{
				// The catch filter lets an OperationCanceledException through only when the
				// caller's token was cancelled. User cancellation therefore aborts the suite,
				// while timeouts or other cancellations count as a failed probe. Every probe uses
				// the same filter.
				result.Status = TestStatus.Failed;
				result.ErrorMessage = ex.Message;
				// ErrorDetails keeps the full exception text including the stack trace, while
				// ErrorMessage holds only the message.
				result.ErrorDetails = ex.ToString();
				result.Recommendation = "Check API key, endpoint URL, and network connectivity";
			}

			// Placed after the try/catch, so the end time is set on both the success and the
			// failure path.
			result.EndTime = DateTime.UtcNow;
			return result;
		}

		/// <summary>
		/// Pairs a short system message with a one-word user message. DetectCapabilitiesFromResults
		/// uses a pass here, together with the large variant, to set system-message support.
		/// </summary>
		private async Task<TestResult> TestSystemMessagesSmall(string modelId, CancellationToken ct)
		{
			var result = new TestResult
			{
				TestName = "System Messages (Small)",
				Description = "Test system message support with small content",
				StartTime = DateTime.UtcNow
			};

			try
			{
				var request = new LLMRequest
				{
					ModelId = modelId,
					Messages = new List<LLMMessage>
					{
						new LLMMessage
						{
							Role = LLMMessageRole.System,
							Content = "You are a helpful assistant."
						},
						new LLMMessage
						{
							Role = LLMMessageRole.User,
							Content = "Hi"
						}
					}
				};

				var response = await _llmService.SendAsync(request, ct);

				result.Status = TestStatus.Passed;
				// The stored reply is capped for display: an 80-character reply becomes its first
				// 50 characters plus '...', while a reply of 50 or fewer characters is kept whole.
				result.Response = response.Content.Length > 50
					? response.Content.Substring(0, 50) + "..."
					: response.Content;
				result.InputTokens = response.Usage.InputTokens;
				result.OutputTokens = response.Usage.OutputTokens;
			}
			catch (Exception ex) when (!(ex is OperationCanceledException) || !ct.IsCancellationRequested)
			{
				result.Status = TestStatus.Failed;
				result.ErrorMessage = ex.Message;
				result.Recommendation = "Disable 'SupportsSystemMessages' in model configuration";
			}

			result.EndTime = DateTime.UtcNow;
			return result;
		}

		/// <summary>
		/// Same shape as the small test, but the system message is a header plus 100 numbered rule
		/// lines, which tests a much longer system prompt. Only token usage is stored, not the
		/// reply text.
		/// </summary>
		private async Task<TestResult> TestSystemMessagesLarge(string modelId, CancellationToken ct)
		{
			var result = new TestResult
			{
				TestName = "System Messages (Large)",
				Description = "Test system message support with large content (~1000 tokens)",
				StartTime = DateTime.UtcNow
			};

			try
			{
				// Generate a large system message (~1000 tokens)
				var largeSystemMessage = new StringBuilder();
				largeSystemMessage.AppendLine("You are a helpful assistant with access to the following information:");
				
				// Add some realistic content
				for (int i = 0; i < 100; i++)
				{
					largeSystemMessage.AppendLine($"Rule {i}: This is an example rule for testing purposes.");
				}

				var request = new LLMRequest
				{
					ModelId = modelId,
					Messages = new List<LLMMessage>
					{
						new LLMMessage
						{
							Role = LLMMessageRole.System,
							Content = largeSystemMessage.ToString()
						},
						new LLMMessage
						{
							Role = LLMMessageRole.User,
							Content = "Based on the rules, say OK"
						}
					}
				};

				var response = await _llmService.SendAsync(request, ct);

				result.Status = TestStatus.Passed;
				result.InputTokens = response.Usage.InputTokens;
				result.OutputTokens = response.Usage.OutputTokens;
			}
			catch (Exception ex) when (!(ex is OperationCanceledException) || !ct.IsCancellationRequested)
			{
				result.Status = TestStatus.Failed;
				result.ErrorMessage = ex.Message;
				result.Recommendation = "System messages may not support large content. Reduce MaxContextTokens or disable system messages.";
			}

			result.EndTime = DateTime.UtcNow;
			return result;
		}

		/// <summary>
		/// Builds one user message of roughly sizeInChars characters and treats an accepted request
		/// as a pass. On a context-length error it tries to read the model's limit from the error
		/// text.
		/// </summary>
		private async Task<TestResult> TestLargeContext(string modelId, int sizeInChars, CancellationToken ct)
		{
			var result = new TestResult
			{
				TestName = $"Large Context Test ({sizeInChars} chars)",
				Description = "Test if model can handle large context sizes",
				StartTime = DateTime.UtcNow
			};

			try
			{
				// Generate a large context (~sizeInChars)
				var largeContext = new StringBuilder();
				largeContext.AppendLine("You are a helpful assistant. Here is reference information:");

				// Generate enough content to reach target size
				for (int i = 0; i < sizeInChars / 100; i++)
				{
					// Filler lines are about 82 to 84 characters each with the newline, a little
					// under the 100 the loop count assumes, so the text falls short of the target.
					// For example, 16000 gives 160 lines and roughly 13,300 characters of filler,
					// and a size under 100 adds no filler lines at all.
					largeContext.AppendLine($"Activity {i}: This is test data for context size validation with some details here.");
				}

				largeContext.AppendLine("Based on the above information, respond with OK.");

				var request = new LLMRequest
				{
					ModelId = modelId,
					Messages = new List<LLMMessage>
					{
						new LLMMessage
						{
							Role = LLMMessageRole.User,
							Content = largeContext.ToString()
						}
					}
				};

				var response = await _llmService.SendAsync(request, ct);

				result.Status = TestStatus.Passed;
				result.Response = response.Content.Length > 100
					? response.Content.Substring(0, 100) + "..."
					: response.Content;
				result.InputTokens = response.Usage.InputTokens;
				result.OutputTokens = response.Usage.OutputTokens;
				result.TotalTokens = response.Usage.TotalTokens;
			}
			catch (Exception ex) when (!(ex is OperationCanceledException) || !ct.IsCancellationRequested)
			{
				// Every failure is recorded, but a recommendation is set only when the message
				// mentions a context limit; other errors leave Recommendation unset.
				result.Status = TestStatus.Failed;
				result.ErrorMessage = ex.Message;
				result.ErrorDetails = ex.ToString();

				// Check for common context length errors
				if (ex.Message.Contains("context length", StringComparison.OrdinalIgnoreCase) ||
					ex.Message.Contains("maximum context", StringComparison.OrdinalIgnoreCase))
				{
					// Try to extract the actual limit from the error message
					// Format: "This model's maximum context length is 272000 tokens"
					var match = Regex.Match(ex.Message, @"(\d+)\s*tokens");
					// Takes the first number directly followed by 'tokens': for 'maximum context
					// length is 8192 tokens, however you requested 9000 tokens' the limit is 8192.
					// A number too large for int fails TryParse and falls through to the generic
					// advice.
					if (match.Success && int.TryParse(match.Groups[1].Value, out int limit))
					{
						// The limit is boxed as an int under this key.
						// DetectCapabilitiesFromResults unboxes it with an int cast and
						// GenerateRecommendations prints it, so the stored type must stay int.
						result.Metadata = new Dictionary<string, object>
						{
							["DetectedContextLimit"] = limit
						};
						result.Recommendation = $"Set MaxContextTokens to {limit} in model configuration. " +
							$"Consider using Copilot Privacy Level 2 instead of Level 4.";
					}
					else
					{
						result.Recommendation = "This model cannot handle large contexts. Reduce MaxContextTokens setting or use Copilot Privacy Level 2.";
					}
				}
			}

			result.EndTime = DateTime.UtcNow;
			return result;
		}

		/// <summary>
		/// Sends the configured temperature, and any successful reply is a pass; replies aren't
		/// compared across temperatures.
		/// </summary>
		private async Task<TestResult> TestTemperatureSupport(string modelId, float temperature, CancellationToken ct)
		{
			var result = new TestResult
			{
				TestName = "Temperature Support",
				Description = $"Test if temperature parameter ({temperature}) is respected",
				StartTime = DateTime.UtcNow
			};

			try
			{
				var request = new LLMRequest
				{
					ModelId = modelId,
					Messages = new List<LLMMessage>
					{
						new LLMMessage
						{
							Role = LLMMessageRole.User,
							Content = "Say hello"
						}
					},
					Options = new LLMOptions
					{
						Temperature = temperature
					}
				};

				var response = await _llmService.SendAsync(request, ct);

				result.Status = TestStatus.Passed;
				result.Response = response.Content;
				result.InputTokens = response.Usage.InputTokens;
				result.OutputTokens = response.Usage.OutputTokens;
			}
			catch (Exception ex) when (!(ex is OperationCanceledException) || !ct.IsCancellationRequested)
			{
				// Check if this is a temperature restriction error
				// Some models (like GPT-5 reasoning models) don't support temperature != 1.0
				if (ex.Message.Contains("temperature", StringComparison.OrdinalIgnoreCase) &&
					(ex.Message.Contains("not supported", StringComparison.OrdinalIgnoreCase) ||
					 ex.Message.Contains("unsupported", StringComparison.OrdinalIgnoreCase) ||
					 ex.Message.Contains("only the default", StringComparison.OrdinalIgnoreCase)))
				{
					// Both branches fail the probe with the same advice. This branch runs when the
					// message names temperature together with one of the restriction phrases; it
					// swaps in a readable message and keeps the raw message as details.
					result.Status = TestStatus.Failed;
					result.ErrorMessage = "Temperature parameter not supported (or only default value 1.0 allowed)";
					result.ErrorDetails = ex.Message;
					result.Recommendation = "Disable 'SupportsTemperature' in model configuration";
				}
				else
				{
					// Other errors, such as network failures, also fail the probe, and they keep
					// the full exception text as details.
					result.Status = TestStatus.Failed;
					result.ErrorMessage = ex.Message;
					result.ErrorDetails = ex.ToString();
					result.Recommendation = "Disable 'SupportsTemperature' in model configuration";
				}
			}

			result.EndTime = DateTime.UtcNow;
			return result;
		}

		/// <summary>
		/// A fixed top_p of 0.9 is sent. As with the temperature probe, any successful reply
		/// passes, and classifying the error changes only the message, not the status.
		/// </summary>
		private async Task<TestResult> TestTopPSupport(string modelId, CancellationToken ct)
		{
			var result = new TestResult
			{
				TestName = "Top-P Support",
				Description = "Test if top_p parameter is respected",
				StartTime = DateTime.UtcNow
			};

			try
			{
				var request = new LLMRequest
				{
					ModelId = modelId,
					Messages = new List<LLMMessage>
					{
						new LLMMessage
						{
							Role = LLMMessageRole.User,
							Content = "Say hello"
						}
					},
					Options = new LLMOptions
					{
						TopP = 0.9f
					}
				};

				var response = await _llmService.SendAsync(request, ct);

				result.Status = TestStatus.Passed;
				result.InputTokens = response.Usage.InputTokens;
				result.OutputTokens = response.Usage.OutputTokens;
			}
			catch (Exception ex) when (!(ex is OperationCanceledException) || !ct.IsCancellationRequested)
			{
				// Check if this is a top_p restriction error
				// Some models (like GPT-5 reasoning models) don't support top_p != 1.0
				if (ex.Message.Contains("top_p", StringComparison.OrdinalIgnoreCase) &&
					(ex.Message.Contains("not supported", StringComparison.OrdinalIgnoreCase) ||
					 ex.Message.Contains("unsupported", StringComparison.OrdinalIgnoreCase) ||
					 ex.Message.Contains("only the default", StringComparison.OrdinalIgnoreCase)))
				{
					result.Status = TestStatus.Failed;
					result.ErrorMessage = "Top-P parameter not supported (or only default value 1.0 allowed)";
					result.ErrorDetails = ex.Message;
					result.Recommendation = "Disable 'SupportsTopP' in model configuration";
				}
				else
				{
					result.Status = TestStatus.Failed;
					result.ErrorMessage = ex.Message;
					result.ErrorDetails = ex.ToString();
					result.Recommendation = "Disable 'SupportsTopP' in model configuration";
				}
			}

			result.EndTime = DateTime.UtcNow;
			return result;
		}

		/// <summary>
		/// Asks for a long story under a token cap and grades the reply by its reported output
		/// usage. With maxTokens 100: 95 output tokens pass and are flagged ReachedLimit, 80 pass
		/// without the flag, 120 give a Warning, and an empty reply gives a Warning whatever the
		/// count.
		/// </summary>
		private async Task<TestResult> TestMaxOutputTokens(string modelId, int maxTokens, CancellationToken ct)
		{
			var result = new TestResult
			{
				TestName = "Max Output Tokens",
				Description = $"Test if MaxTokens={maxTokens} parameter limits output",
				StartTime = DateTime.UtcNow
			};

			try
			{
				var request = new LLMRequest
				{
					ModelId = modelId,
					Messages = new List<LLMMessage>
					{
						new LLMMessage
						{
							Role = LLMMessageRole.User,
							Content = "Write a long story about process mining (at least 500 words)"
						}
					},
					Options = new LLMOptions
					{
						MaxTokens = maxTokens
					}
				};

				var response = await _llmService.SendAsync(request, ct);

				// Check for empty response first
				if (string.IsNullOrEmpty(response.Content))
				{
					// The empty check comes first, so an empty reply is never graded as a pass
					// just because its token count is within the cap.
					result.Status = TestStatus.Warning;
					result.InputTokens = response.Usage.InputTokens;
					result.OutputTokens = response.Usage.OutputTokens;
					result.ErrorMessage = "Response was empty (reasoning model may have used all tokens for thinking)";
					result.Recommendation = "MaxTokens parameter may not be suitable for reasoning models - consider increasing limit or using max_completion_tokens";
				}
				else if (response.Usage.OutputTokens <= maxTokens)
				{
					result.Status = TestStatus.Passed;
					result.InputTokens = response.Usage.InputTokens;
					result.OutputTokens = response.Usage.OutputTokens;
					result.TotalTokens = response.Usage.TotalTokens;
					result.Response = $"Output limited to {response.Usage.OutputTokens} tokens (max: {maxTokens})";

					// Within ten tokens of the cap (90 or more for a cap of 100) is marked as
					// reaching the limit; otherwise Metadata stays unset.
					if (response.Usage.OutputTokens >= maxTokens - 10)
					{
						result.Metadata = new Dictionary<string, object>
						{
							["ReachedLimit"] = true
						};
					}
				}
				else
				{
					// Output exceeded the max - parameter not respected
					result.Status = TestStatus.Warning;
					// A Warning is not Failed, so GenerateRecommendations ignores this probe, and
					// DetectCapabilitiesFromResults reads its token count only on a Passed status.
					result.InputTokens = response.Usage.InputTokens;
					result.OutputTokens = response.Usage.OutputTokens;
					result.Response = $"Output was {response.Usage.OutputTokens} tokens (exceeded max: {maxTokens})";
					result.Recommendation = "MaxTokens parameter may not be respected accurately";
				}
			}
			catch (Exception ex) when (!(ex is OperationCanceledException) || !ct.IsCancellationRequested)
			{
				result.Status = TestStatus.Failed;
				result.ErrorMessage = ex.Message;
				result.ErrorDetails = ex.ToString();
				result.Recommendation = "MaxTokens parameter may not be supported";
			}

			result.EndTime = DateTime.UtcNow;
			return result;
		}

		/// <summary>
		/// Asks for a JSON object both in the prompt and through the json_object response format,
		/// then checks that the reply parses.
		/// </summary>
		private async Task<TestResult> TestJSONMode(string modelId, CancellationToken ct)
		{
			var result = new TestResult
			{
				TestName = "JSON Mode",
				Description = "Test if model can return valid JSON output",
				StartTime = DateTime.UtcNow
			};

			try
			{
				var request = new LLMRequest
				{
					ModelId = modelId,
					Messages = new List<LLMMessage>
					{
						new LLMMessage
						{
							Role = LLMMessageRole.System,
							Content = "You are a helpful assistant that responds in JSON format. Always return valid JSON objects only, with no additional text or explanation."
						},
						new LLMMessage
						{
							Role = LLMMessageRole.User,
							Content = "Return a JSON object with a 'colors' array containing three color names: red, green, and blue. Return ONLY the JSON object, no other text."
						}
					},
					Options = new LLMOptions
					{
						ResponseFormat = "json_object"
					}
				};

				var response = await _llmService.SendAsync(request, ct);

				// Try to parse as JSON
				try
				{
					// Remove potential markdown code blocks
					var jsonContent = response.Content?.Trim() ?? "";
					// Strips a fenced code block. For a reply made of three backticks, 'json', a
					// newline, the object, a newline and three backticks, everything up to the
					// first newline and the closing fence are removed and the rest is trimmed.
					if (jsonContent.StartsWith("```"))
					{
						var firstNewline = jsonContent.IndexOf('\n');
						if (firstNewline > 0)
						{
							jsonContent = jsonContent.Substring(firstNewline + 1);
						}
						if (jsonContent.EndsWith("```"))
						{
							jsonContent = jsonContent.Substring(0, jsonContent.Length - 3);
						}
						jsonContent = jsonContent.Trim();
					}

					// Parsing is the only check, so any valid JSON passes, not just an object
					// holding the requested colors. A null or blank reply becomes an empty string
					// and fails to parse.
					JsonDocument.Parse(jsonContent);
					result.Status = TestStatus.Passed;
					result.Response = jsonContent.Length > 100 ? jsonContent.Substring(0, 100) + "..." : jsonContent;
					result.InputTokens = response.Usage.InputTokens;
					result.OutputTokens = response.Usage.OutputTokens;
					result.Metadata = new Dictionary<string, object> { ["ValidJSON"] = true };
				}
				catch (JsonException jsonEx)
				{
					// A parse failure is reported with the raw reply, cut to 200 characters for
					// Response and kept whole in ErrorDetails.
					result.Status = TestStatus.Failed;
					var truncated = response.Content.Length > 200 ? response.Content.Substring(0, 200) + "..." : response.Content;
					result.ErrorMessage = $"Response was not valid JSON: {jsonEx.Message}";
					result.Response = truncated;
					result.ErrorDetails = $"Full response:\n{response.Content}";
					result.Recommendation = "JSON mode may not be supported or working correctly";
				}
			}
			catch (Exception ex) when (!(ex is OperationCanceledException) || !ct.IsCancellationRequested)
			{
				// This handler covers failures of the request itself rather than of parsing, which
				// is why the advice is to drop the response format.
				result.Status = TestStatus.Failed;
				result.ErrorMessage = ex.Message;
				result.ErrorDetails = ex.ToString();
				result.Recommendation = "JSON mode not supported - remove ResponseFormat parameter";
			}

			result.EndTime = DateTime.UtcNow;
			return result;
		}

		/// <summary>
		/// Offers one function tool described by a JSON-schema style parameter map and sets the
		/// tool choice to required, then checks whether the reply carries tool calls.
		/// </summary>
		private async Task<TestResult> TestToolCalling(string modelId, CancellationToken ct)
		{
			var result = new TestResult
			{
				TestName = "Tool/Function Calling",
				Description = "Test if model can call defined functions/tools",
				StartTime = DateTime.UtcNow
			};

			try
			{
				var tools = new List<LLMTool>
				{
					new LLMTool
					{
						Type = "function",
						Function = new LLMFunction
						{
							Name = "get_weather",
							Description = "Gets the weather for a given location",
							Parameters = new Dictionary<string, object>
							{
								["type"] = "object",
								["properties"] = new Dictionary<string, object>
								{
									["location"] = new Dictionary<string, object>
									{
										["type"] = "string",
										["description"] = "The city name, e.g. San Francisco"
									}
								},
								["required"] = new List<string> { "location" }
							}
						}
					}
				};

				var request = new LLMRequest
				{
					ModelId = modelId,
					Messages = new List<LLMMessage>
					{
						new LLMMessage
						{
							Role = LLMMessageRole.User,
							Content = "What's the weather like in San Francisco?"
						}
					},
					Options = new LLMOptions
					{
						Tools = tools,
						ToolChoice = "required"  // Force tool use
					}
				};

				var response = await _llmService.SendAsync(request, ct);

				// Check if model actually called the tool
				if (response.ToolCalls != null && response.ToolCalls.Any())
				{
					// Parsed tool calls are the strongest evidence. Only the first call's function
					// name is recorded, with the total count kept in Metadata.
					result.Status = TestStatus.Passed;
					result.Response = $"Model called function: {response.ToolCalls[0].Function.Name}";
					result.InputTokens = response.Usage.InputTokens;
					result.OutputTokens = response.Usage.OutputTokens;
					result.Metadata = new Dictionary<string, object>
					{
						["ToolCallsCount"] = response.ToolCalls.Count,
						["FunctionName"] = response.ToolCalls[0].Function.Name
					};
				}
				else if (response.FinishReason == "tool_calls")
				{
					// A tool_calls finish reason without parsed calls still counts as a pass, so
					// support is recognised even when no call objects come back.
					result.Status = TestStatus.Passed;
					result.Response = "Model supports tool calling (finish_reason: tool_calls)";
					result.InputTokens = response.Usage.InputTokens;
					result.OutputTokens = response.Usage.OutputTokens;
				}
				else
				{
					// Model responded but didn't use tools - not supported
					result.Status = TestStatus.Failed;
					// A plain text reply despite the required choice fails the probe. The details
					// list the finish reason, the call count and the content, printing 'null' or
					// 'empty' where a value is absent.
					result.ErrorMessage = $"Model did not return tool calls (FinishReason: {response.FinishReason ?? "null"})";
					result.Response = response.Content;
					result.ErrorDetails = $"Full response debug:\n" +
						$"  FinishReason: {response.FinishReason ?? "null"}\n" +
						$"  ToolCalls: {(response.ToolCalls == null ? "null" : $"Count={response.ToolCalls.Count}")}\n" +
						$"  Content: {(string.IsNullOrEmpty(response.Content) ? "empty" : response.Content)}";
					result.Recommendation = "Disable 'SupportsToolCalling' in model configuration";
				}
			}
			catch (Exception ex) when (!(ex is OperationCanceledException) || !ct.IsCancellationRequested)
			{
				result.Status = TestStatus.Failed;
				result.ErrorMessage = ex.Message;
				result.ErrorDetails = ex.ToString();
				result.Recommendation = "Disable 'SupportsToolCalling' in model configuration";
			}

			result.EndTime = DateTime.UtcNow;
			return result;
		}

		/// <summary>
		/// Sends one user message with two parts: a text question and an inline base64 PNG passed
		/// as a data URL in an image_url part.
		/// </summary>
		private async Task<TestResult> TestVision(string modelId, CancellationToken ct)
		{
			var result = new TestResult
			{
				TestName = "Vision Support",
				Description = "Test if model can process image inputs",
				StartTime = DateTime.UtcNow
			};

			try
			{
				// Create a minimal 1x1 red pixel PNG (base64 encoded)
				var testImageBase64 = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==";

				var request = new LLMRequest
				{
					ModelId = modelId,
					Messages = new List<LLMMessage>
					{
						new LLMMessage
						{
							Role = LLMMessageRole.User,
							ContentParts = new List<LLMContentPart>
							{
								new LLMContentPart
								{
									Type = "text",
									Text = "What color is this image? Respond with just the color name."
								},
								new LLMContentPart
								{
									Type = "image_url",
									ImageUrl = new LLMImageUrl
									{
										Url = $"data:image/png;base64,{testImageBase64}"
									}
								}
							}
						}
					}
				};

				var response = await _llmService.SendAsync(request, ct);

				// Any non-empty reply passes. Whether it mentions red is only recorded in Metadata
				// and doesn't affect the status.
				if (!string.IsNullOrEmpty(response.Content))
				{
					result.Status = TestStatus.Passed;
					result.Response = response.Content.Length > 100 ? response.Content.Substring(0, 100) + "..." : response.Content;
					result.InputTokens = response.Usage.InputTokens;
					result.OutputTokens = response.Usage.OutputTokens;
					result.Metadata = new Dictionary<string, object>
					{
						["ResponseContainsColor"] = response.Content.Contains("red", StringComparison.OrdinalIgnoreCase)
					};
				}
				else
				{
					result.Status = TestStatus.Failed;
					result.ErrorMessage = "Empty response from vision test";
					result.Recommendation = "Disable 'SupportsVision' in model configuration";
				}
			}
			catch (Exception ex) when (!(ex is OperationCanceledException) || !ct.IsCancellationRequested)
			{
				result.Status = TestStatus.Failed;
				result.ErrorMessage = ex.Message;
				result.ErrorDetails = ex.ToString();
				result.Recommendation = "Disable 'SupportsVision' in model configuration";
			}

			result.EndTime = DateTime.UtcNow;
			return result;
		}

		/// <summary>
		/// Maps a short lower-cased name to one probe with fixed arguments: 'system' runs only the
		/// small system-message probe, 'temperature' uses 0.7, and 'context' uses 16000 characters.
		/// The method isn't async, so an unknown name throws ArgumentException straight to the
		/// caller instead of returning a faulted task, and a null name throws when lowered.
		/// </summary>
		public Task<TestResult> RunSingleTestAsync(string modelId, string testName, CancellationToken ct = default)
		{
			return testName.ToLower() switch
			{
				"connectivity" => TestBasicConnectivity(modelId, ct),
				"system" => TestSystemMessagesSmall(modelId, ct),
				"temperature" => TestTemperatureSupport(modelId, 0.7f, ct),
				"context" => TestLargeContext(modelId, 16000, ct),
				_ => throw new ArgumentException($"Unknown test: {testName}", nameof(testName))
			};
		}

		/// <summary>
		/// Runs a reduced suite with five flags turned on, while the other flags keep
		/// BasicTestOptions' defaults, and returns only the capability set. When the model is
		/// unknown or the suite throws, TestModelAsync never assigns DetectedCapabilities, so the
		/// report's initial value comes back.
		/// </summary>
		public async Task<ModelCapabilities> DetectCapabilitiesAsync(string modelId, CancellationToken ct = default)
		{
			// Quick capability detection - run essential tests
			var report = await TestModelAsync(modelId, new BasicTestOptions
			{
				TestBasicConnectivity = true,
				TestTemperature = true,
				TestTopP = true,
				TestSystemMessages = true,
				TestLargeContext = true
			}, ct);

			return report.DetectedCapabilities;
		}

		/// <summary>
		/// Turns each failed result into configuration advice by matching substrings of TestName,
		/// so a renamed probe must keep these substrings. Warning results are ignored. 'System
		/// Message' matches both system probes, and 'Tool' matches the tool-calling probe.
		/// </summary>
		private void GenerateRecommendations(BasicModelTestReport report)
		{
			var failedTests = report.TestResults.Where(t => t.Status == TestStatus.Failed);

			foreach (var failedTest in failedTests)
			{
				// System Messages
				if (failedTest.TestName.Contains("System Message", StringComparison.OrdinalIgnoreCase))
				{
					// The Contains checks keep advice that several failed tests can trigger, such
					// as the two system-message probes, from appearing twice.
					if (!report.Recommendations.Contains("Disable 'SupportsSystemMessages' in model configuration"))
						report.Recommendations.Add("Disable 'SupportsSystemMessages' in model configuration");
				}

				// Context Size
				if (failedTest.TestName.Contains("Large Context", StringComparison.OrdinalIgnoreCase))
				{
					// A limit parsed from the context probe becomes a concrete setting. The
					// privacy-level advice is added once, detected by substring rather than exact
					// text.
					if (failedTest.Metadata?.ContainsKey("DetectedContextLimit") == true)
					{
						var limit = failedTest.Metadata["DetectedContextLimit"];
						report.Recommendations.Add($"Set MaxContextTokens to {limit}");
					}
					if (!report.Recommendations.Any(r => r.Contains("Privacy Level 2")))
					{
						report.Recommendations.Add("Use Copilot Privacy Level 2 instead of Level 4 to reduce context size");
					}
				}

				// Temperature
				if (failedTest.TestName.Contains("Temperature", StringComparison.OrdinalIgnoreCase))
				{
					// Added without a presence check; a run holds at most one temperature probe
					// and one top-P probe, so each line appears once.
					report.Recommendations.Add("Disable 'SupportsTemperature' in model configuration");
				}

				// Top-P
				if (failedTest.TestName.Contains("Top-P", StringComparison.OrdinalIgnoreCase))
				{
					report.Recommendations.Add("Disable 'SupportsTopP' in model configuration");
				}

				// Streaming
				if (failedTest.TestName.Contains("Streaming", StringComparison.OrdinalIgnoreCase))
				{
					if (!report.Recommendations.Contains("Disable 'SupportsStreaming' in model configuration"))
						report.Recommendations.Add("Disable 'SupportsStreaming' in model configuration");
				}

				// JSON Mode
				if (failedTest.TestName.Contains("JSON Mode", StringComparison.OrdinalIgnoreCase))
				{
					if (!report.Recommendations.Contains("Disable 'SupportsJSONMode' in model configuration"))
						report.Recommendations.Add("Disable 'SupportsJSONMode' in model configuration");
				}

				// Tool Calling
				if (failedTest.TestName.Contains("Tool", StringComparison.OrdinalIgnoreCase))
				{
					if (!report.Recommendations.Contains("Disable 'SupportsToolCalling' in model configuration"))
						report.Recommendations.Add("Disable 'SupportsToolCalling' in model configuration");
				}

				// Vision
				if (failedTest.TestName.Contains("Vision", StringComparison.OrdinalIgnoreCase))
				{
					if (!report.Recommendations.Contains("Disable 'SupportsVision' in model configuration"))
						report.Recommendations.Add("Disable 'SupportsVision' in model configuration");
				}

				// Max Output Tokens
				if (failedTest.TestName.Contains("Max Output Tokens", StringComparison.OrdinalIgnoreCase))
				{
					if (!report.Recommendations.Contains("MaxTokens parameter may not be supported"))
						report.Recommendations.Add("MaxTokens parameter may not be supported or respected by this model");
				}
			}
		}

		/// <summary>
		/// Builds the capability set in two layers: context and output limits come from the
		/// defaults for the provider's model name, then support flags come from this run. A flag is
		/// true only if a matching probe passed, so a probe that wasn't run or ended in Warning
		/// leaves it false.
		/// </summary>
		private void DetectCapabilitiesFromResults(BasicModelTestReport report)
		{
			var caps = new ModelCapabilities();

			// Get model defaults first
			var model = _llmService.GetModel(report.ModelId);
			if (model != null)
			{
				// Defaults are keyed by the provider's model name, not by the configured id. When
				// no defaults exist, both limits stay at ModelCapabilities' initial values.
				var defaults = ModelCapabilityDefaults.GetDefaults(model.ProviderModelName);
				if (defaults != null)
				{
					caps.MaxContextTokens = defaults.MaxContextTokens;
					caps.MaxOutputTokens = defaults.MaxOutputTokens;
				}
			}

			// Override with detected capabilities from tests
			caps.SupportsTemperature = report.TestResults.Any(t =>
				t.TestName.Contains("Temperature", StringComparison.OrdinalIgnoreCase) &&
				t.Status == TestStatus.Passed);

			caps.SupportsTopP = report.TestResults.Any(t =>
				t.TestName.Contains("Top-P", StringComparison.OrdinalIgnoreCase) &&
				t.Status == TestStatus.Passed);

			// Any is used, so one passing system-message probe is enough: a passing small probe
			// and a failing large probe still yield true.
			caps.SupportsSystemMessages = report.TestResults.Any(t =>
				t.TestName.Contains("System Message", StringComparison.OrdinalIgnoreCase) &&
				t.Status == TestStatus.Passed);

			caps.SupportsJSONMode = report.TestResults.Any(t =>
				t.TestName.Contains("JSON Mode", StringComparison.OrdinalIgnoreCase) &&
				t.Status == TestStatus.Passed);

			caps.SupportsToolCalling = report.TestResults.Any(t =>
				t.TestName.Contains("Tool", StringComparison.OrdinalIgnoreCase) &&
				t.Status == TestStatus.Passed);

			caps.SupportsVision = report.TestResults.Any(t =>
				t.TestName.Contains("Vision", StringComparison.OrdinalIgnoreCase) &&
				t.Status == TestStatus.Passed);

			// Update max context if detected from test
			var contextTest = report.TestResults.FirstOrDefault(t =>
				t.TestName.Contains("Large Context", StringComparison.OrdinalIgnoreCase));

			if (contextTest != null)
			{
				if (contextTest.Metadata?.ContainsKey("DetectedContextLimit") == true)
				{
					// A limit parsed from an error in the context probe overrides the default
					// limit.
					caps.MaxContextTokens = (int)contextTest.Metadata["DetectedContextLimit"];
				}
			}

			// Update max output tokens if detected from test
			var maxTokensTest = report.TestResults.FirstOrDefault(t =>
				t.TestName.Contains("Max Output Tokens", StringComparison.OrdinalIgnoreCase));

			// The Max Output Tokens result fills MaxOutputTokens only when the probe passed and
			// the defaults left the value at 0. With a cap of 100 and 95 tokens returned, a model
			// without defaults gets 95, while a model with a default keeps it.
			if (maxTokensTest != null && maxTokensTest.Status == TestStatus.Passed)
			{
				// If MaxTokens parameter was successfully tested, use the actual output tokens
				// This represents the model's max output capability
				if (maxTokensTest.OutputTokens.HasValue && caps.MaxOutputTokens == 0)
				{
					caps.MaxOutputTokens = maxTokensTest.OutputTokens.Value;
				}
			}

			report.DetectedCapabilities = caps;
		}
	}
}
