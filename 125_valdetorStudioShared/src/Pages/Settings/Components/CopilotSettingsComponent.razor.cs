/*
 * Probes a chosen provider and model name to find which request settings the model accepts, its
 * token limits and its tool-calling tier, then writes the results into the component's editable
 * model fields. The detection method builds a throwaway LLMService around just that provider and
 * model, runs the basic test suite and then the triage tool-calling tests against the same derived
 * model id, and reports progress through AddProgressMessage while re-rendering with
 * StateHasChanged. Results end in the CurrentModel* fields, ConfigResultsSummary and
 * ModelHasBeenTested; nothing is stored to a repository in this method.
 */
using valdetor.Blazor.Configuration;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Llm;
using valdetor.Engine.Llm.Models;
using valdetor.Engine.Llm.Testing;
using valdetor.Shared.Services;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.ExportData;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.Types;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Pages.Settings.Components
{
    public partial class CopilotSettingsComponent : ComponentBase, IDisposable
    {
#region Auto Detect Capabilities
        /// <summary>
        /// Auto-detects capabilities for the current model using the testing framework.
        /// </summary>
        private async Task AutoDetectCapabilitiesAsync()
        {
            // Set loading state and clear messages
            DetectingCapabilities = true;
            // The progress log and test counters are reset before anything else, so a rerun never
            // shows lines or counts from the previous run.
            ProgressMessages.Clear();
            CurrentTestIndex = 0;
            TotalTests = 0;
            await InvokeAsync(StateHasChanged);

            // The validation returns below sit inside the try, so the finally block still clears
            // DetectingCapabilities and re-renders even when a check fails.
            try
            {
                // This line is logged before validation, so a failed check still leaves it as the
                // only progress entry.
                await AddProgressMessage("Starting capability detection...");

                // Validate selection
                if (SelectedProviderGuid == Guid.Empty)
                {
                    // On these early returns ModelHasBeenTested and the capability fields are left
                    // exactly as they were.
                    MessageService?.ShowError("Please select a provider first.");
                    return;
                }

                if (string.IsNullOrWhiteSpace(CurrentModelProviderName))
                {
                    MessageService?.ShowError("Please enter a provider model name first.");
                    return;
                }

                // A null Providers collection yields null here and so falls into the same
                // "Provider not found." path as an unknown id.
                var provider = Providers?.FirstOrDefault(p => p.LlmProviderId == SelectedProviderGuid);
                if (provider == null)
                {
                    MessageService?.ShowError("Provider not found.");
                    return;
                }

                await AddProgressMessage($"Provider: {provider.ProviderName} ({provider.ProviderType})");
                await AddProgressMessage($"Model: {CurrentModelProviderName}");
                await AddProgressMessage("---");

                // Clear existing capabilities so we start fresh
                await AddProgressMessage("Clearing existing capabilities...");
                // Every detected field is blanked before testing; if a test later throws, the
                // model is left with all flags false and no token limits rather than its old
                // values.
                CurrentModelSupportsTemperature = false;
                CurrentModelSupportsTopP = false;
                CurrentModelSupportsFrequencyPenalty = false;
                CurrentModelSupportsPresencePenalty = false;
                CurrentModelSupportsReasoningEffort = false;
                CurrentModelSupportsVerbosity = false;
                CurrentModelSupportsSystemMessages = false;
                CurrentModelSupportsToolCalling = false;
                CurrentModelSupportsVision = false;
                CurrentModelSupportsStreaming = false;
                CurrentModelMaxContextTokens = null;
                CurrentModelMaxOutputTokens = null;
                await InvokeAsync(StateHasChanged);
                // Waits 300 ms after the cleared values are rendered before the tests start.
                await Task.Delay(300);

                // Create LLMProvider and LLMModel for testing
                var llmProviderConfig = new LLMProvider
                {
                    ProviderId = provider.LlmProviderId.ToString(),
                    Type = MapProviderType(provider.ProviderType),
                    ApiKey = provider.ApiKey ?? string.Empty,
                    BaseUrl = provider.BaseUrl,
                    OrganizationId = provider.OrganizationId
                };

                // The id is derived from the provider model name, for example "GPT 4.1_mini"
                // becomes "gpt-4.1_mini" after lowercasing and space replacement, then
                // "gpt-4.1-mini", then "gpt-4-1-mini"; both test runs look the model up by this
                // id, so it must match the entry in tempConfig.
                var testModelConfig = new LLMModel
                {
                    ModelId = CurrentModelProviderName.ToLowerInvariant().Replace(" ", "-").Replace("_", "-").Replace(".", "-"),
                    DisplayName = CurrentModelDisplayName,
                    ProviderId = provider.LlmProviderId.ToString(),
                    ProviderModelName = CurrentModelProviderName,
                    Capabilities = new ModelCapabilities
                    {
                        SupportsTemperature = true,
                        SupportsTopP = true,
                        SupportsSystemMessages = true
                    }
                };

                // Create a temporary LLM service with both provider and model configuration
                var tempConfig = new LLMConfiguration
                {
                    Providers = new List<LLMProvider> { llmProviderConfig },
                    Models = new List<LLMModel> { testModelConfig }
                };
                // The service knows only this one provider and model, so the tests run against
                // exactly the values on screen rather than any saved configuration.
                var llmService = new LLMService(tempConfig);

                // Build test options - enable connectivity, temperature, context, and system message testing
                var options = new BasicTestOptions
                {
                    TestBasicConnectivity = true,
                    TestTemperature = true,
                    TestTopP = false,
                    TestSystemMessages = true,  // Important: test system message support
                    TestLargeContext = true,     // Test context limit detection
                    LargeContextSize = 16000,    // Test with 16K characters (~4K tokens) - smaller to reduce cost
                    TestTimeout = TimeSpan.FromSeconds(45),
                    OnProgress = (profile, test, current, total) =>
                    {
                        // The task returned by OnTestProgress is discarded, so the test runner
                        // does not wait for each progress update to finish.
                        _ = OnTestProgress(test, current, total);
                    }
                };

                // Run the basic tests using ModelId from the model configuration
                var report = await llmService.TestModelBasicAsync(testModelConfig.ModelId, options, CancellationToken.None);

                // Update UI with detected capabilities
                var detected = report.DetectedCapabilities;
                // Every capability except tool calling and streaming is taken straight from the
                // basic test report.
                CurrentModelSupportsTemperature = detected.SupportsTemperature;
                CurrentModelSupportsTopP = detected.SupportsTopP;
                CurrentModelSupportsFrequencyPenalty = detected.SupportsFrequencyPenalty;
                CurrentModelSupportsPresencePenalty = detected.SupportsPresencePenalty;
                CurrentModelSupportsReasoningEffort = detected.SupportsReasoningEffort;
                CurrentModelSupportsVerbosity = detected.SupportsVerbosity;
                CurrentModelSupportsSystemMessages = detected.SupportsSystemMessages;
                CurrentModelSupportsVision = detected.SupportsVision;
                // Streaming is set to true whatever the report says, since the basic run never
                // exercises it.
                CurrentModelSupportsStreaming = true; // Basic test uses non-streaming, assume streaming supported
                CurrentModelMaxContextTokens = detected.MaxContextTokens;
                CurrentModelMaxOutputTokens = detected.MaxOutputTokens;

                // Run tool calling quality test to determine tier
                await AddProgressMessage("---");
                await AddProgressMessage("Running tool calling quality tests...");
                // The triage tester reuses the same temporary service and model id; its per-step
                // progress callback is a no-op, so only the two surrounding messages appear in the
                // log.
                var triageTestResult = await new TriageQualityTester(llmService).RunTriageTestsAsync(
                    testModelConfig.ModelId,
                    _ => { },
                    CancellationToken.None);

                // Tool-calling support and the tier both come from the triage result, not from the
                // basic report.
                TriageAccuracyPercent = triageTestResult.AccuracyPercent;
                CurrentModelSupportsToolCalling = triageTestResult.SupportsToolCalling;
                CurrentModelTier = triageTestResult.RecommendedTier;

                await AddProgressMessage("---");
                await AddProgressMessage("Model configured successfully!");
                await AddProgressMessage("");
                await AddProgressMessage("Capabilities:");
                // Each line uses "+" for a supported feature and "o" otherwise; the tool-calling
                // line uses "x" when disabled.
                await AddProgressMessage($"  {(detected.SupportsSystemMessages ? "+" : "o")} System Messages: {(detected.SupportsSystemMessages ? "Supported" : "Not supported")}");
                await AddProgressMessage($"  {(detected.SupportsTemperature ? "+" : "o")} Temperature: {(detected.SupportsTemperature ? "Supported" : "Fixed at model default")}");
                await AddProgressMessage($"  {(CurrentModelSupportsToolCalling ? "+" : "x")} Tool Calling: {(CurrentModelSupportsToolCalling ? $"Enabled ({TriageAccuracyPercent}% accuracy)" : $"Disabled ({TriageAccuracyPercent}% accuracy - below 80% threshold)")}");
                // These limits use N0 grouping, so 128000 prints as "128,000" under a culture with
                // comma separators.
                await AddProgressMessage($"  + Max Context: {detected.MaxContextTokens:N0} tokens");
                await AddProgressMessage($"  + Max Output: {detected.MaxOutputTokens:N0} tokens");
                // The tier line is written only when the triage test returned a non-empty tier.
                if (!string.IsNullOrEmpty(CurrentModelTier))
                {
                    await AddProgressMessage($"  + Model Tier: {CurrentModelTier}");
                }
                await AddProgressMessage("");
                await AddProgressMessage($"Ready to use with valdetor copilot. (Duration: {report.TotalDuration.TotalSeconds:F1}s)");

                // Build configuration results summary for display
                var resultBuilder = new System.Text.StringBuilder();
                // The summary is built separately from the progress log and shown once
                // ShowConfigResults is set.
                resultBuilder.AppendLine($"Model '{CurrentModelDisplayName}' has been configured.");
                resultBuilder.AppendLine();

                // Tool Calling with accuracy
                if (CurrentModelSupportsToolCalling)
                {
                    resultBuilder.AppendLine($"[OK] Tool Calling: ENABLED ({TriageAccuracyPercent}% accuracy)");
                    resultBuilder.AppendLine("    This model can intelligently route requests to the right agent.");
                }
                else
                {
                    resultBuilder.AppendLine($"[!] Tool Calling: DISABLED ({TriageAccuracyPercent}% accuracy)");
                    resultBuilder.AppendLine("    Below 80% threshold. Can be used for text but not agent routing.");
                }
                resultBuilder.AppendLine();
                // The "[OK]" prefix on these two lines is fixed; only the trailing text changes
                // with the detected value.
                resultBuilder.AppendLine($"[OK] System Messages: {(detected.SupportsSystemMessages ? "Supported" : "Not supported")}");
                resultBuilder.AppendLine($"[OK] Temperature: {(detected.SupportsTemperature ? "Supported" : "Fixed at model default")}");
                resultBuilder.AppendLine();

                // Tier recommendation
                if (!string.IsNullOrEmpty(CurrentModelTier))
                {
                    resultBuilder.AppendLine($"[OK] Tier: {CurrentModelTier}");
                    // Only these four tier names get an explanatory line; any other non-empty tier
                    // shows just its name.
                    switch (CurrentModelTier)
                    {
                        case "Small":
                            resultBuilder.AppendLine("    Fast responses (<2s) - ideal for quick routing tasks.");
                            break;
                        case "Agent":
                            resultBuilder.AppendLine("    High accuracy (90%+) - suitable for complex reasoning.");
                            break;
                        case "Thinking":
                            resultBuilder.AppendLine("    Extended reasoning - for complex multi-step problems.");
                            break;
                        case "Disabled":
                            resultBuilder.AppendLine("    Below 80% accuracy - not suitable for tool calling.");
                            break;
                    }
                    resultBuilder.AppendLine();
                }

                // These values come from the basic report, which is also where
                // CurrentModelMaxContextTokens and CurrentModelMaxOutputTokens were set above.
                resultBuilder.AppendLine($"Context: {detected.MaxContextTokens:N0} tokens");
                resultBuilder.AppendLine($"Output: {detected.MaxOutputTokens:N0} tokens");
                resultBuilder.AppendLine();
                resultBuilder.AppendLine($"Test duration: {report.TotalDuration.TotalSeconds:F1}s");

                // Store results for display
                ConfigResultsSummary = resultBuilder.ToString();
                ShowConfigResults = true;

                // Mark model as tested
                ModelHasBeenTested = true;
            }
            catch (Exception ex)
            {
                // Any failure in building the service or in either test run lands here; the
                // message goes both to the progress log and to MessageService, which is skipped if
                // the service is null.
                await AddProgressMessage($"ERROR: {ex.Message}");
                MessageService?.ShowError($"Failed to detect capabilities: {ex.Message}", ex);
                // Marks the model untested so its fields, possibly left cleared above, are not
                // treated as detected results.
                ModelHasBeenTested = false;
            }
            finally
            {
                // Runs after success, failure and each early return, so the detecting state cannot
                // stay stuck on.
                DetectingCapabilities = false;
                await InvokeAsync(StateHasChanged);
            }
        }
        #endregion
    }
}
