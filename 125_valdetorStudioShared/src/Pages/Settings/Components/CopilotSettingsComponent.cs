/*
 * Validates a model entered on the Copilot settings form. It builds an LLM configuration that
 * holds only the selected provider and this one model, then runs a basic test suite through
 * LLMService. It streams progress lines to the page and stores a formatted text report. The method
 * shares component state with the rendered page: TestingModel drives the busy state,
 * ProgressMessages and CurrentTestIndex/TotalTests/CurrentTestName show live progress, and
 * ModelTestResult, ModelTestSuccess and ModelHasBeenTested hold the outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using valdetor.Engine.Llm;
using valdetor.Engine.Llm.Models;
using valdetor.Engine.Llm.Testing;
using LlmProvider = valdetor.Engine.Llm.Models.LLMProvider;

namespace valdetor.Studio.Shared.Pages.Settings.Components
{
    public partial class CopilotSettingsComponent : ComponentBase, IDisposable
    {
        /// <summary>
        /// The body shown here stores no model record. It only runs the tests and sets
        /// ModelTestResult, ModelTestSuccess and ModelHasBeenTested, and a failure at any step ends
        /// in the outer finally.
        /// </summary>
        protected async Task SaveModel()
		{
			try
			{
				// Everything left over from a previous run is reset and the page is rendered at
				// once, so stale progress lines and results never show alongside the new run.
				this.TestingModel = true;
				this.ModelTestResult = string.Empty;
				this.ModelTestSuccess = true;
				this.ProgressMessages.Clear();
				this.CurrentTestIndex = 0;
				this.TotalTests = 0;
				await this.InvokeAsync(this.StateHasChanged);

				try
				{
					await this.AddProgressMessage("Starting comprehensive model tests...");

					// The checks run in order: provider, then model name, then provider lookup.
					// The first failure sets the message, and control falls through to the finally
					// without contacting any provider.
					if (this.SelectedProviderGuid == Guid.Empty)
					{
						this.ModelTestResult = "Please select a provider.";
						this.ModelTestSuccess = false;
					}
					else if (string.IsNullOrWhiteSpace(this.CurrentModelProviderName))
					{
						this.ModelTestResult = "Please enter a provider model name.";
						this.ModelTestSuccess = false;
					}
					else
					{
						// Get provider details
						var provider = this.Providers?.FirstOrDefault(p => p.LlmProviderId == this.SelectedProviderGuid);
						// If Providers is null, the null-conditional lookup yields null, so this
						// branch also reports "Provider not found."
						if (provider == null)
						{
							this.ModelTestResult = "Provider not found.";
							this.ModelTestSuccess = false;
						}
						else
						{
							await this.AddProgressMessage($"Provider: {provider.ProviderName} ({provider.ProviderType})");
							await this.AddProgressMessage($"Model: {this.CurrentModelProviderName}");
							await this.AddProgressMessage("---");

							// Create LLM configuration from current form values
							var providerConfig = new LlmProvider
							{
								ProviderId = provider.LlmProviderId.ToString(),
								Type = this.MapProviderType(provider.ProviderType),
								ApiKey = provider.ApiKey ?? string.Empty,
								BaseUrl = provider.BaseUrl,
								OrganizationId = provider.OrganizationId
							};

							// The model id is normalised from the entered name. For example, "GPT
							// 4.1_mini" becomes "gpt 4.1_mini", then "gpt-4.1_mini", then
							// "gpt-4.1-mini", and finally "gpt-4-1-mini". The same id must be
							// passed to TestModelBasicAsync below so the service can find this
							// model.
							var modelId = this.CurrentModelProviderName.ToLowerInvariant()
								.Replace(" ", "-")
								.Replace("_", "-")
								.Replace(".", "-");

							// The capability flags come straight from the form checkboxes. The
							// test options below use only the temperature and system-message
							// flags.
							var modelConfig = new LLMModel
							{
								ModelId = modelId,
								ProviderId = provider.LlmProviderId.ToString(),
								ProviderModelName = this.CurrentModelProviderName,
								DisplayName = this.CurrentModelDisplayName,
								Capabilities = new ModelCapabilities
								{
									SupportsTemperature = this.CurrentModelSupportsTemperature,
									SupportsTopP = this.CurrentModelSupportsTopP,
									SupportsFrequencyPenalty = this.CurrentModelSupportsFrequencyPenalty,
									SupportsPresencePenalty = this.CurrentModelSupportsPresencePenalty,
									SupportsReasoningEffort = this.CurrentModelSupportsReasoningEffort,
									SupportsVerbosity = this.CurrentModelSupportsVerbosity,
									SupportsSystemMessages = this.CurrentModelSupportsSystemMessages,
									SupportsToolCalling = this.CurrentModelSupportsToolCalling,
									SupportsVision = this.CurrentModelSupportsVision
								}
							};

							// The configuration holds just this one provider and one model, so the
							// test service can resolve no other pair.
							var configuration = new LLMConfiguration
							{
								Providers = new List<LlmProvider> { providerConfig },
								Models = new List<LLMModel> { modelConfig }
							};

							// Create LLM service and test
							var llmService = new LLMService(configuration);

							// Use the comprehensive test runner
							var testOptions = new BasicTestOptions
							{
								TestBasicConnectivity = true,
								TestTemperature = this.CurrentModelSupportsTemperature,
								TestTopP = false,
								TestSystemMessages = this.CurrentModelSupportsSystemMessages,
								TestLargeContext = true,
								LargeContextSize = 16000,
								TestTimeout = TimeSpan.FromSeconds(45),
								OnProgress = (testName, status, current, total) =>
								{
									// Update UI with progress
									this.CurrentTestIndex = current;
									this.TotalTests = total;
									this.CurrentTestName = testName;
									// OnProgress is a synchronous delegate, so the re-render is
									// requested through InvokeAsync without awaiting it.
									this.InvokeAsync(this.StateHasChanged);
								}
							};

							// The announced count adds one for each enabled test flag. TestTopP is
							// left out because it is always false here. With temperature and
							// system messages both supported, the count is 4; with neither, it is
							// 2.
							await this.AddProgressMessage($"Running {(testOptions.TestBasicConnectivity ? 1 : 0) + (testOptions.TestTemperature ? 1 : 0) + (testOptions.TestSystemMessages ? 1 : 0) + (testOptions.TestLargeContext ? 1 : 0)} tests...");

							var testReport = await llmService.TestModelBasicAsync(modelId, testOptions);

							// Store capabilities for reporting
							var detectedCaps = testReport.DetectedCapabilities;

							await this.AddProgressMessage("---");
							// These lines appear whenever TestModelBasicAsync returns without
							// throwing. Pass or fail results for each test appear only in the
							// report built below.
							await this.AddProgressMessage($"Model validated successfully!");
							await this.AddProgressMessage("");
							await this.AddProgressMessage($"Capabilities:");
							await this.AddProgressMessage($"  {(detectedCaps.SupportsSystemMessages ? "+" : "o")} System Messages: {(detectedCaps.SupportsSystemMessages ? "Supported" : "Not supported")}");
							await this.AddProgressMessage($"  {(detectedCaps.SupportsTemperature ? "+" : "o")} Temperature: {(detectedCaps.SupportsTemperature ? "Supported" : "Fixed at model default")}");
							// The N0 format adds group separators and no decimals. For example,
							// 128000 shows as "128,000" under a culture that uses commas.
							await this.AddProgressMessage($"  + Max Context: {detectedCaps.MaxContextTokens:N0} tokens");
							await this.AddProgressMessage($"  + Max Output: {detectedCaps.MaxOutputTokens:N0} tokens");
							await this.AddProgressMessage("");
							await this.AddProgressMessage($"Ready to use with valdetor copilot. (Duration: {testReport.TotalDuration.TotalSeconds:F1}s)");

							// Build detailed success message with capabilities
							var reportBuilder = new StringBuilder();
							reportBuilder.AppendLine($"Validation Report for {testReport.ModelDisplayName}");
							reportBuilder.AppendLine($"Provider: {testReport.ProviderId}");
							reportBuilder.AppendLine($"Duration: {testReport.TotalDuration.TotalSeconds:F2}s");
							reportBuilder.AppendLine();

							// Capabilities section
							reportBuilder.AppendLine("Capabilities:");
							reportBuilder.AppendLine($"  System Messages: {(detectedCaps.SupportsSystemMessages ? "Supported" : "Not supported")}");
							reportBuilder.AppendLine($"  Temperature: {(detectedCaps.SupportsTemperature ? "Supported" : "Fixed at model default")}");
							reportBuilder.AppendLine($"  Max Context: {detectedCaps.MaxContextTokens:N0} tokens");
							reportBuilder.AppendLine($"  Max Output: {detectedCaps.MaxOutputTokens:N0} tokens");
							reportBuilder.AppendLine();

							// Test results summary
							reportBuilder.AppendLine("Test Results:");
							reportBuilder.AppendLine("---");

							foreach (var result in testReport.TestResults)
							{
								// Passed maps to "+" and Failed maps to "x". Any other status,
								// such as a skipped test, maps to "o".
								var statusIcon = result.Status == TestStatus.Passed ? "+" :
								               result.Status == TestStatus.Failed ? "x" : "o";

								reportBuilder.AppendLine($"{statusIcon} {result.TestName}: {result.Status}");

								// A per-test duration line is written only when some time was
								// actually measured.
								if (result.Duration.TotalMilliseconds > 0)
								{
									reportBuilder.AppendLine($"    Duration: {result.Duration.TotalSeconds:F2}s");
								}

								// Token counts are written only when the result carries an input
								// token count.
								if (result.InputTokens.HasValue)
								{
									reportBuilder.AppendLine($"    Tokens: {result.InputTokens} input, {result.OutputTokens} output");
								}

								if (!string.IsNullOrEmpty(result.ErrorMessage))
								{
									reportBuilder.AppendLine($"    Note: {result.ErrorMessage}");
								}

								reportBuilder.AppendLine();
							}

							// Add recommendations if any
							if (testReport.Recommendations.Any())
							{
								reportBuilder.AppendLine("Recommendations:");
								foreach (var recommendation in testReport.Recommendations)
								{
									reportBuilder.AppendLine($"  - {recommendation}");
								}
							}

							// A report is produced even if some individual tests failed, and
							// ModelTestSuccess is set to true in that case too.
							this.ModelTestResult = reportBuilder.ToString();
							this.ModelTestSuccess = true;
							// If MessageService is null, the null-conditional operator skips the
							// toast, and the report still stands.
							this.MessageService?.ShowSuccess($"Model validated successfully! Context: {detectedCaps.MaxContextTokens:N0} tokens, Output: {detectedCaps.MaxOutputTokens:N0} tokens.");
							this.ModelHasBeenTested = true;
						}
					}
				}
				catch (HttpRequestException httpEx)
				{
					// The catch clauses go from most to least specific. HTTP failures get a hint
					// about connectivity, cancellations (which include HttpClient timeouts) get a
					// timeout message, and anything else reports its raw message. Each one clears
					// ModelHasBeenTested.
					this.ModelTestResult = $"Connection failed: {httpEx.Message}\n\nCheck provider Base URL and network connectivity.";
					this.ModelTestSuccess = false;
					this.ModelHasBeenTested = false;
					await this.AddProgressMessage($"ERROR: Connection failed - {httpEx.Message}");
				}
				catch (TaskCanceledException)
				{
					this.ModelTestResult = "Model test timeout - please check your configuration and try again.";
					this.ModelTestSuccess = false;
					this.ModelHasBeenTested = false;
					await this.AddProgressMessage("ERROR: Test timeout - check configuration");
				}
				catch (Exception ex)
				{
					this.ModelTestResult = $"Model test failed: {ex.Message}";
					this.ModelTestSuccess = false;
					this.ModelHasBeenTested = false;
					await this.AddProgressMessage($"ERROR: {ex.Message}");
				}
			}
			finally
			{
				// This runs after validation messages, successes and every caught exception alike.
				// It clears the busy flag and renders the final state.
				this.TestingModel = false;
				await this.InvokeAsync(this.StateHasChanged);
			}
		}
    }
}
