/*
 * Outcome of a copilot run, settable only inside its assembly; SetErrorMessage returns the same
 * instance so calls can be chained or returned directly.
 */
namespace valdetor.Api.Client;
public class CopilotResponse {
    public bool Success { get; internal set; }
    public string? ResponseMessage { get; internal set; }
    public bool TimedOut { get; internal set; } = false;
    public string? ErrorMessage { get; internal set; } 
    public string? RunId { get; internal set; } = null;

    public CopilotResponse SetErrorMessage(string errorMessage)
    {
        ErrorMessage = errorMessage;
        return this;
    }
}
