/*
 * Declares an async delegate that takes a system message and a user message and returns a string;
 * its cancellation token defaults to none.
 */
namespace valdetor.Studio.ActionSteps.Insights;

public delegate System.Threading.Tasks.Task<string> LlmSendAsync(
    string systemMessage,
    string userMessage,
    System.Threading.CancellationToken cancellationToken = default);
