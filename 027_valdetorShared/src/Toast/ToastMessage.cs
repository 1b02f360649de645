namespace valdetor.Super.Components.Toast;

/// <summary>
/// A toast raised through MessageService.ShowToast and shown by the toast container.
/// </summary>
public class ToastMessage
{
    /// <summary>
    /// Heading of the toast; MessageService fills a blank one from <see cref="Type"/>.
    /// </summary>
    public string Title { get; set; }

    public string Content { get; set; }

    public EToastType Type { get; set; }

    /// <summary>
    /// How long the toast stays, in milliseconds.
    /// </summary>
    public int Timeout { get; set; } = 5000;
}
