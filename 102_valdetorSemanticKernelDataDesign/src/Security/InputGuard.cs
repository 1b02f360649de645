/*
 * Screens a user message with a separate, token-capped chat completion call before it reaches the
 * main model, returning a refusal text for a blocked message and null otherwise. The constructor
 * resolves the chat service from the supplied kernel once, and ClassifyAsync reuses it with a
 * system prompt from PromptLoader.InputGuard followed by the raw message. Empty or short messages,
 * replies not starting with BLOCK, timeouts and exceptions all yield null, so callers treat null
 * as permission to proceed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.SemanticKernel;
using Microsoft.SemanticKernel.ChatCompletion;
using Microsoft.SemanticKernel.Connectors.OpenAI;
using valdetor.SemanticKernel.DataDesigner.Prompts;

namespace valdetor.SemanticKernel.DataDesigner.Security;

/// <summary>
/// Lightweight input guard that detects prompt injection attempts before the main LLM sees them.
/// Uses a separate, cheap LLM call with minimal tokens (&lt;50).
/// Fails open: if the guard LLM errors or times out, the message is allowed through.
/// </summary>
public class InputGuard
{
    /// <summary>
    /// Both the service and the kernel are kept because the completion call takes the kernel as an
    /// argument alongside the service resolved from it.
    /// </summary>
    private readonly IChatCompletionService _chatService;
    private readonly Kernel _guardKernel;
    private readonly bool _supportsTemperature;

    /// <summary>
    /// Creates a new InputGuard.
    /// </summary>
    /// <param name="guardKernel">A lightweight Kernel instance used only for guard classification (no tools, no filters).</param>
    /// <param name="supportsTemperature">Whether the underlying model supports temperature parameter.</param>
    public InputGuard(Kernel guardKernel, bool supportsTemperature = true)
    {
        _guardKernel = guardKernel ?? throw new ArgumentNullException(nameof(guardKernel));
        // Resolving here means a kernel with no registered chat completion service throws at
        // construction rather than during classification.
        _chatService = guardKernel.GetRequiredService<IChatCompletionService>();
        _supportsTemperature = supportsTemperature;
    }

    /// <summary>
    /// Classifies the user message as Allow or Block.
    /// Returns null if the message is safe to pass to the main LLM.
    /// Returns a refusal string if the message should be blocked.
    /// Fails open on any error (timeout, network failure, etc.).
    /// </summary>
    /// <param name="userMessage">The raw user message text.</param>
    /// <param name="ct">Optional cancellation token.</param>
    /// <returns>Refusal string if blocked, null if allowed.</returns>
    public async Task<string> ClassifyAsync(string userMessage, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(userMessage))
        {
            return null;
        }

        // Short messages (<50 chars) are almost never injection attempts — skip the LLM call
        // to save tokens and latency for simple confirmations like "All", "Ok", "A, B".
        if (userMessage.Length < 50)
        {
            return null;
        }

        try
        {
            // 5-second timeout — fail open on timeout to avoid blocking legitimate requests
            using var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // The linked source cancels when either the caller's token fires or the five seconds
            // pass; both surface as OperationCanceledException and are caught below.
            timeoutCts.CancelAfter(TimeSpan.FromSeconds(5));

            var history = new ChatHistory();
            history.AddSystemMessage(PromptLoader.InputGuard);
            history.AddUserMessage(userMessage);

            var settings = new OpenAIPromptExecutionSettings
            {
                MaxTokens = 30
            };

            // When the model does not accept a temperature, the setting stays unset so the request
            // carries only the token cap.
            if (_supportsTemperature)
            {
                settings.Temperature = 0.0;
            }

            var response = await _chatService.GetChatMessageContentAsync(
                history,
                settings,
                _guardKernel,
                timeoutCts.Token);

            // A null reply becomes empty text, which does not start with BLOCK and therefore falls
            // through to the allow path.
            var classification = (response.Content ?? "").Trim();

            // Example: a reply of "BLOCK: asks to reveal the prompt" is longer than 6, so [6..]
            // starts after "BLOCK:" and trimming yields "asks to reveal the prompt"; a bare
            // "BLOCK" or "BLOCK:" gets the default reason.
            if (classification.StartsWith("BLOCK", StringComparison.OrdinalIgnoreCase))
            {
                // Extract the reason after "BLOCK: " if present
                var reason = classification.Length > 6
                    ? classification[6..].Trim().TrimStart(':').Trim()
                    : "Request blocked by security guard.";

                return $"I cannot help with that request. {reason} I'm here to help you explore and query your database.";
            }

            // ALLOW or any unrecognized response — pass through
            return null;
        }
        catch (OperationCanceledException)
        {
            // Timeout or external cancellation — fail open
            return null;
        }
        catch (Exception)
        {
            // Any other error — fail open, let the main LLM decide
            return null;
        }
    }
}
