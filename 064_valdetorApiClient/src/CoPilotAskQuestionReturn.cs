/*
 * Result of a copilot question; setting TimeOut always forces Success to false.
 */
namespace valdetor.Api.Client;
public class CoPilotAskQuestionReturn {
    private bool _timeout;

    public bool Success { get; set; }

    public bool TimeOut
    {
        get => _timeout;
        set
        {
            _timeout = value;
            Success = false;
        }
    }

    public string? Response { get; set; }
}
