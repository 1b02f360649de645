namespace valdetor.Shared.Events;

/// <summary>
/// Shows or hides the loading overlay with a message.
/// </summary>
public class LoadingEvent
{
    public bool IsLoading { get; set; }

    public string Message { get; set; }
}
