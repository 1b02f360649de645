namespace valdetor.Shared.Events;

/// <summary>
/// The project started or finished loading.
/// </summary>
public class ProjectLoadingStateChangedEvent
{
    public bool IsLoading { get; set; }
}
